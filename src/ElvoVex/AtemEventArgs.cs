/*
 * Event data carrying a command string and its parameter string, both set once by the constructor
 * and exposed only through read-only properties.
 */
using System;

namespace ElvoVex {
    public class AtemEventArgs : EventArgs {
        private readonly string cmd;
        private readonly string param;

        public AtemEventArgs(string cmd, string param) {
            this.cmd = cmd;
            this.param = param;
        }

        public string CmdText {
            get { return cmd; }
        }

        public string Param {
            get { return param; }
        }

    }

}
