using System.Windows;
using System.Windows.Input;

namespace BRINEVO
{
    /// <summary>
    /// The small window shown while NotesList is minimized; a click on it restores the owner.
    /// </summary>
    public partial class Window2 : Window
    {
        public NotesList myOwner;

        public Window2()
        {
            InitializeComponent();
        }

        private void myBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            myOwner.WindowState = WindowState.Normal;
            myOwner.Activate();
        }
    }
}
