/*
 * Carries data for one message snapshot: title, GUID, snapshot id, solution name, editable HTML
 * file and a directory defaulting to empty.
 */
namespace DorroNo
{
    public class RemoteMsgSnapshot
    {
        public RemoteMsgSnapshot()
        {
        }

        public string MessageTitle { get; set; }
        public string MessageGuid { get; set; }
        public string SnapShotId { get; set; }
        public string MessageDirectory = string.Empty;
        public string HTMLFileForEditing { get; set; }
        public string SolutionName { get; set; }
    }
}
