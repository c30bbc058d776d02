using System;
using System.Windows.Forms;

namespace Router
{
    /// <summary>
    /// Router.exe: runs the router form, which does all the routing from its constructor
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new RouterForm());
        }
    }
}
