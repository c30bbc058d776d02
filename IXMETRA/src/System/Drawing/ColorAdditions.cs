using System.Drawing;

/*
 * Pens object has an upper-case property for each named pen.
 * Brushes object has an upper-case property for each named brush.
 */

namespace System.Drawing
{
    /// <summary>
    /// Pens of common colors
    /// </summary>
    public static class Pens
    {
        /// <summary>
        /// A solid black pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Black = new Pen(System.Drawing.Color.Black);
        /// <summary>
        /// A solid silver pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Silver = new Pen(System.Drawing.Color.Silver);
        /// <summary>
        /// A solid gray pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Gray = new Pen(System.Drawing.Color.Gray);
        /// <summary>
        /// A solid white pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen White = new Pen(System.Drawing.Color.White);
        /// <summary>
        /// A solid maroon pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Maroon = new Pen(System.Drawing.Color.Maroon);
        /// <summary>
        /// A solid red pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Red = new Pen(System.Drawing.Color.Red);
        /// <summary>
        /// A solid purple pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Purple = new Pen(System.Drawing.Color.Purple);
        /// <summary>
        /// A solid fuchsia pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Fuchsia = new Pen(System.Drawing.Color.Fuchsia);
        /// <summary>
        /// A solid green pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Green = new Pen(System.Drawing.Color.Green);
        /// <summary>
        /// A solid lime pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Lime = new Pen(System.Drawing.Color.Lime);
        /// <summary>
        /// A solid olive pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Olive = new Pen(System.Drawing.Color.Olive);
        /// <summary>
        /// A solid yellow pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Yellow = new Pen(System.Drawing.Color.Yellow);
        /// <summary>
        /// A solid navy pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Navy = new Pen(System.Drawing.Color.Navy);
        /// <summary>
        /// A solid blue pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Blue = new Pen(System.Drawing.Color.Blue);
        /// <summary>
        /// A solid teal pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Teal = new Pen(System.Drawing.Color.Teal);
        /// <summary>
        /// A solid aqua pen
        /// </summary>
        /// <value>Pen</value>
        public static Pen Aqua = new Pen(System.Drawing.Color.Aqua);
    }

    /// <summary>
    /// Brushes of common colors
    /// </summary>
    public static class Brushes
    {
        /// <summary>
        /// A solid black brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Black = new SolidBrush(System.Drawing.Color.Black);
        /// <summary>
        /// A solid silver brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Silver = new SolidBrush(System.Drawing.Color.Silver);
        /// <summary>
        /// A solid gray brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Gray = new SolidBrush(System.Drawing.Color.Gray);
        /// <summary>
        /// A solid white brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush White = new SolidBrush(System.Drawing.Color.White);
        /// <summary>
        /// A solid maroon brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Maroon = new SolidBrush(System.Drawing.Color.Maroon);
        /// <summary>
        /// A solid red brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Red = new SolidBrush(System.Drawing.Color.Red);
        /// <summary>
        /// A solid purple brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Purple = new SolidBrush(System.Drawing.Color.Purple);
        /// <summary>
        /// A solid fuchsia brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Fuchsia = new SolidBrush(System.Drawing.Color.Fuchsia);
        /// <summary>
        /// A solid green brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Green = new SolidBrush(System.Drawing.Color.Green);
        /// <summary>
        /// A solid lime brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Lime = new SolidBrush(System.Drawing.Color.Lime);
        /// <summary>
        /// A solid olive brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Olive = new SolidBrush(System.Drawing.Color.Olive);
        /// <summary>
        /// A solid yellow brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Yellow = new SolidBrush(System.Drawing.Color.Yellow);
        /// <summary>
        /// A solid navy brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Navy = new SolidBrush(System.Drawing.Color.Navy);
        /// <summary>
        /// A solid blue brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Blue = new SolidBrush(System.Drawing.Color.Blue);
        /// <summary>
        /// A solid teal brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Teal = new SolidBrush(System.Drawing.Color.Teal);
        /// <summary>
        /// A solid aqua brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush Aqua = new SolidBrush(System.Drawing.Color.Aqua);
        /// <summary>
        /// A solid light cyan brush
        /// </summary>
        /// <value>Brush</value>
        public static Brush LightCyan = new SolidBrush(System.Drawing.Color.LightCyan);
    }
}
