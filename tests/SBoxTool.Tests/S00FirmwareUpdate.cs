using System.Text;

namespace SBoxTool.UI
{
    /// <summary>
    /// Test-only stand-in for the WPF firmware page: what FirmwareUpdate reports, and its lock state.
    /// </summary>
    public class S00FirmwareUpdate
    {
        private readonly StringBuilder info = new StringBuilder();
        private volatile bool isUpdate;

        public bool IsUpdate
        {
            get { return this.isUpdate; }
            set { this.isUpdate = value; }
        }

        public string Info
        {
            get { lock (this.info) return this.info.ToString(); }
        }

        public void AppendInfo(string msgstr)
        {
            lock (this.info) this.info.Append(msgstr);
        }
    }
}
