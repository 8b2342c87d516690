/*
 * Derives from DetailsData and adds no members of its own.
 */
namespace AiSleepView
{
    /// <summary>
    /// レポートタブの利用者リスト用の一行データ(項目は DetailsData と同じ)
    /// </summary>
    internal class PrintData : DetailsData
    {
        /// <summary>
        /// Passes all three arguments unchanged to the base constructor.
        /// </summary>
        public PrintData(string id, string room_name, string name) : base(id, room_name, name)
        {
        }
    }
}
