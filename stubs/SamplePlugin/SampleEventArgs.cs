// Stand-in plug-in for other teams' plug-ins: typed arguments of topic://Sample/Message.
using System;

namespace SamplePlugin
{
    public class SampleEventArgs : EventArgs
    {
        private string _s;
        private int _i;
        private string[] _arr = new string[0];
        private int[] _intArr = new int[0];

        public string S
        {
            get { return this._s; }
            set { this._s = value; }
        }

        public int I
        {
            get { return this._i; }
            set { this._i = value; }
        }

        public string[] Arr
        {
            get { return this._arr; }
            set { this._arr = value; }
        }

        public int[] IntArr
        {
            get { return this._intArr; }
            set { this._intArr = value; }
        }
    }
}
