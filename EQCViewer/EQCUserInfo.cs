/*
 * Login credentials; api_login sends userEmail as the username and userPassword as the password.
 */
using System;

namespace EQCViewer
{
    public class EQCUserInfo
    {
        public EQCUserInfo()
        {
            this.userEmail = String.Empty;
            this.userPassword = String.Empty;
        }

        public String userEmail { set; get; }
        public String userPassword { set; get; }

    }
}
