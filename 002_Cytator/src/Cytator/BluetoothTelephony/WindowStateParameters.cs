/*
 * Holds a window's position, size and minimized flag. Its setters keep values usable: a position
 * outside the primary screen falls back to 0, and a size of zero or less falls back to a default.
 */
using Cytator.BluetoothTelephony.Properties;
using System.Windows.Forms;

namespace Cytator.BluetoothTelephony
{
    public class WindowStateParameters
    {
        private int positionX;
        public int PositionX
        {
            get
            {
                return positionX;
            }
            set
            {
                // Bounds are inclusive, e.g. on a 1920-wide screen 1920 is kept but 1921 or -5
                // becomes 0.
                if (value >= 0 && value <= Screen.PrimaryScreen.Bounds.Width)
                    positionX = value;
                else
                    positionX = 0;
            }
        }

        private int positionY;
        public int PositionY
        {
            get
            {
                return positionY;
            }
            set
            {
                if (value >= 0 && value <= Screen.PrimaryScreen.Bounds.Height)
                    positionY = value;
                else
                    positionY = 0;
            }
        }

        private int width;
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                // A width of 0 or less becomes 400, and the height setter below likewise turns 0
                // or less into 500.
                if (value <= 0)
                    width = 400;
                else
                    width = value;
            }
        }

        private int height;
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                if (value <= 0)
                    height = 500;
                else
                    height = value;
            }
        }

        private bool isMinimized;
        public bool IsMinimized
        {
            get
            {
                return isMinimized;
            }
            set
            {
                isMinimized = value;
            }
        }
    }
}
