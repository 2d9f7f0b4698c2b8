/*
 * Data objects that are serialized to and from JSON for the video platform's REST calls. All of
 * them share a Guid ID and message fields. Sessions add a name and a parent folder, uploads add a
 * session and a target, and the process object adds the state value used to finish an upload.
 */
namespace ElvoVex
{
    using System;

    public class PanoptoBaseObject
    {
        /// <summary>
        /// A public field rather than a property; Newtonsoft serializes public fields as well, so
        /// the ID travels in both directions.
        /// </summary>
        public Guid ID;
        public int MessageID { get; set; }
        public string Message { get; set; }
    }

    class PanoptoSession : PanoptoBaseObject
    {
        /// <summary>
        /// Parameterless constructors let the JSON deserializer build instances from server
        /// replies.
        /// </summary>
        public PanoptoSession() { }

        public PanoptoSession(string sessionName, string parentID)
        {
            Name = sessionName;
            ParentFolderID = parentID;
        }

        public string Name { get; set; }
        public string ParentFolderID { get; set; }
    }

    class PanoptoUpload : PanoptoBaseObject
    {
        public PanoptoUpload() { }

        public PanoptoUpload(string sessionID, string sessionName)
        {
            SessionID = sessionID;
            UploadTarget = sessionName;

        }

        public string SessionID { get; set; }

        public string UploadTarget { get; set; }
    }

    class PanoptoProcess : PanoptoBaseObject
    {
        public PanoptoProcess() { }

        public PanoptoProcess(string sessionID, string target, Guid uploadID, int uploadState)
        {
            SessionID = sessionID;
            UploadTarget = target;
            State = uploadState;
            ID = uploadID;
        }

        /// <summary>
        /// ProcessSession sets this to 1 when it finishes an upload.
        /// </summary>
        public int State { get; set; }

        public string SessionID { get; set; }

        public string UploadTarget { get; set; }


    }
}
