// Stand-in for the measurement instrument IppFileUpload uploads to: answers the line protocol of the
// instrument SDK stand-in (stubs/IonSdk, IppConnection) and keeps its file system in a folder.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Devices
{
    public static class InstrumentDevice
    {
        /// <summary>
        /// options[0]: the folder that holds the instrument's files ("/import/project/a.xml" is
        /// &lt;folder&gt;/import/project/a.xml). Records every command but DATA with Command, and the
        /// notifications N52 (upload done) and N53 (upload canceled or failed) with Note.
        /// </summary>
        public static void Run(Channel channel, Recorder recorder, string[] options)
        {
            string root = Path.GetFullPath(options[0]);
            string lastNumber = null;
            string lastReply = null;
            FileStream file = null;
            long fileLeft = 0;

            while (true)
            {
                // Channel.ReadLine gives one char per byte; the lines are UTF-8.
                string line = Encoding.UTF8.GetString(channel.ReadLine().Select(c => (byte)c).ToArray());
                string[] parts = line.Split(new[] { ' ' }, 3);
                if (parts.Length < 2 || !parts[0].StartsWith("#"))
                    continue;

                // A command sent again after a lost reply is answered again, not done twice.
                if (parts[0] == lastNumber)
                {
                    channel.Write(Encoding.UTF8.GetBytes(lastNumber + " " + lastReply + "\n"));
                    continue;
                }

                string verb = parts[1];
                string argument = parts.Length > 2 ? parts[2] : "";
                if (verb != "DATA")
                    recorder.Command(argument == "" ? verb : verb + " " + argument);

                // A file not yet complete is dropped by any command other than its data.
                if (file != null && verb != "DATA")
                {
                    string name = file.Name;
                    file.Dispose();
                    file = null;
                    File.Delete(name);
                }

                string reply;
                try
                {
                    reply = Execute(verb, argument, root, recorder, ref file, ref fileLeft);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException || ex is ArgumentException)
                {
                    reply = "ERR " + ex.Message.Replace('\n', ' ');
                }

                lastNumber = parts[0];
                lastReply = reply;
                channel.Write(Encoding.UTF8.GetBytes(lastNumber + " " + reply + "\n"));
            }
        }

        private static string Execute(string verb, string argument, string root, Recorder recorder, ref FileStream file, ref long fileLeft)
        {
            switch (verb)
            {
                case "PING":
                    return "OK";

                case "SET":
                    if (argument != "N52" && argument != "N53")
                        return "ERR unknown tag " + argument;
                    recorder.Note(argument);
                    return "OK " + argument + "=1";

                case "RMDIR":
                    string folder = LocalPath(root, argument);
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    return "OK";

                case "OPEN":
                    string[] lengthAndPath = argument.Split(new[] { ' ' }, 2);
                    string path = LocalPath(root, lengthAndPath[1]);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    fileLeft = long.Parse(lengthAndPath[0]);
                    file = new FileStream(path, FileMode.Create, FileAccess.Write);
                    break;

                case "DATA":
                    if (file == null)
                        return "ERR no file open";
                    byte[] data = Convert.FromBase64String(argument);
                    if (data.Length > fileLeft)
                        return "ERR more data than announced";
                    file.Write(data, 0, data.Length);
                    fileLeft -= data.Length;
                    break;

                default:
                    return "ERR unknown command " + verb;
            }

            // The file is stored once its announced length arrived.
            if (fileLeft == 0)
            {
                file.Dispose();
                file = null;
            }
            return "OK";
        }

        private static string LocalPath(string root, string instrumentPath)
        {
            return Path.Combine(root, instrumentPath.TrimStart('/'));
        }
    }
}
