/*
 * Abstract Form base that declares the settings a window takes: the project file and the port name
 * are write-only, and the three flags can be read and written.
 */
using System.Windows.Forms;

namespace FlashMe.User_Interface
{
    public abstract class StartableForm : Form
    {
        public abstract string ProjectFileName
        {
            set;
        }
        public abstract string ComPortName
        {
            set;
        }
        public abstract bool RefreshProject
        {
            get;
            set;
        }
        public abstract bool AutoStart
        {
            get;
            set;
        }
        public abstract bool AutoClose
        {
            get;
            set;
        }
    }
}
