using System;
using System.Windows.Forms;

namespace RegDongle
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Form1 closes itself in its constructor when the dongle reports an error.
            Form1 form = new Form1();
            if (!form.IsDisposed)
                Application.Run(form);
        }
    }
}
