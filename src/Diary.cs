/*
 * Holds a path, integer size, changed flag and long position, all starting empty or zero.
 */
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace WelvaTro
{
    class Diary
    {
        public string Path = "";
        public int Size = 0;
        public bool Changed = false;
        public long lPosition = 0;

        public Diary()
        {
            Path = "";
            Size = 0;
            Changed = false;
        }
    }
}
