/*
 * Parses an "x,y,width,height" string into a Rectangle, scaling x and width by one factor and y
 * and height by another.
 */
using System;
using System.Drawing;

namespace CylaLia.WebAPI.Model
{
    public class RectangleTools
    {
        public static Rectangle GetRectangle(string bounds, double widthFactor, double heightFactor)
        {
            if (String.IsNullOrEmpty(bounds))
                throw new ArgumentException("Bounds parameter cannot be null or empty.");

            string[] values = bounds.Split(',');
            if (values.Length != 4)
                throw new ArgumentException("Incorrect bounds value. Must be 4 integers, separated by comma");
            // The int cast truncates, so 5 scaled by 1.5 becomes 7.
            int x = (int)(int.Parse(values[0]) * widthFactor);
            int y = (int)(int.Parse(values[1]) * heightFactor);
            int width = int.Parse(values[2]);
            // A width or height of zero or less is kept unscaled. For example, "10,20,0,50" with
            // factors 2 and 0.5 gives (20,10,0,25).
            if (width > 0)
                width = (int)(width * widthFactor);
            int height = int.Parse(values[3]);
            if (height > 0)
                height = (int)(height * heightFactor);
            return new Rectangle(x, y, width, height);
        }
    }
}
