using System;
using System.Windows.Forms;
using FlashMe.Argument_Parser;
using FlashMe.User_Interface;

namespace FlashMe
{
    public static class Program
    {
        /// <summary>
        /// Arguments: -mode=Normal|Expert, -project=&lt;file&gt;, -port=&lt;name&gt;, -refresh, -autostart,
        /// -autoclose.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateForm(args));
        }

        /// <summary>
        /// Creates the window of the requested mode. The options are handed over once its handle
        /// exists, since AutoStart runs the project at once and the worker invokes on the form;
        /// the project and the port come first.
        /// </summary>
        public static StartableForm CreateForm(string[] args)
        {
            var arguments = new ArgumentInformation(args);
            var mode = OperationModes.Normal;
            string value;
            if (arguments.TryGetArgumentValue("-mode=", out value))
            {
                mode = (OperationModes)Enum.Parse(typeof(OperationModes), value, true);
            }

            StartableForm form = mode == OperationModes.Expert ? (StartableForm)new ExpertForm() : new DealerForm();
            form.Load += delegate
            {
                if (arguments.TryGetArgumentValue("-project=", out value))
                {
                    form.ProjectFileName = value;
                }
                if (arguments.TryGetArgumentValue("-port=", out value))
                {
                    form.ComPortName = value;
                }
                if (arguments.CheckArgumentExistance("-refresh"))
                {
                    form.RefreshProject = true;
                }
                if (arguments.CheckArgumentExistance("-autoclose"))
                {
                    form.AutoClose = true;
                }
                if (arguments.CheckArgumentExistance("-autostart"))
                {
                    form.AutoStart = true;
                }
            };
            return form;
        }
    }
}
