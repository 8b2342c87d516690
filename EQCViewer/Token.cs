/*
 * Session tokens filled by api_login and api_token, which overwrite both strings and set
 * refreshDate to local DateTime.Now. api_token reads the stored refreshToken, so the same instance
 * is passed back each time.
 */
using System;

namespace EQCViewer
{
    public class Token
    {
        public Token()
        {
            this.accessToken = String.Empty;
            this.refreshToken = String.Empty;
            this.refreshDate = new DateTime();
        }

        public Token(String accessToken, String refreshToken, DateTime refreshDate)
        {
            this.accessToken = accessToken;
            this.refreshToken = refreshToken;
            this.refreshDate = refreshDate;
        }

        public String accessToken { set; get; }
        public String refreshToken { set; get; }
        public DateTime refreshDate { set; get; }
    }
}
