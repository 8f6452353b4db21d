using System.Windows.Forms;

namespace FlashMe.User_Interface
{
    public enum MemoryBlockStates
    {
        Free, Used, Erased, Programmed
    }
    public enum WorkingStates
    {
        Initialize,
        LoadProject,
        RunProject,
        AutoContinueFalse,
    }
}
