/*
 * Holds one list-view row: an ID, a room name and a name, all set together by the constructor and
 * changeable afterwards.
 */
namespace AiSleepView
{
    /// <summary>
    /// Listview用の一行データ
    /// </summary>
    ///

    internal class DetailsData
    {
        public string ID { get; set; }
        public string RoomName { get; set; }
        public string Name { get; set; }

        public DetailsData(string id, string room_name, string name)
        {
            ID = id;
            RoomName = room_name;
            Name = name;
        }
    }
}
