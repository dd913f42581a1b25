// Stand-in for the MIP platform (Brimerel.MIP.Platform.Common): a plain replacement of the platform's
// common helpers that the Multiskan FC driver calls. Not part of the driver.
using System.Collections.Generic;
using System.Text;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// A point of a plate: zero-based column (X) and row (Y).
    /// </summary>
    public class Point2D
    {
        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }

    /// <summary>
    /// Converts the selected measure points of a plate to hex masks and back.
    /// A measure point is a point of a well (the well-point grid) in the grid of all wells:
    /// column = well column * x points + point x, row = well row * y points + point y.
    /// </summary>
    public static class BoolArrayToHexMaskConverter
    {
        private const string HEX_DIGITS = "0123456789ABCDEF";

        /// <summary>
        /// Encodes the selected measure points as one hex mask per measure-point row, bit n standing for column n.
        /// </summary>
        /// <param name="wellPointGrid">The points measured in each well, [x, y].</param>
        /// <param name="maxLength">The length the masks must fit in.</param>
        /// <param name="wells">The selected wells, zero-based {column, row}.</param>
        /// <param name="columns">The columns of the plate.</param>
        /// <param name="rows">The rows of the plate.</param>
        /// <param name="isTooLong">True when the masks do not fit into <paramref name="maxLength"/>.</param>
        /// <param name="fixedWidth">True to give every mask all its digits, leading zeros included.</param>
        /// <param name="separated">True to separate the masks by a space.</param>
        /// <returns>The masks.</returns>
        public static string PointSequenceToHexMasks(bool[,] wellPointGrid, uint maxLength, IEnumerable<Point2D> wells, uint columns, uint rows, out bool isTooLong, bool fixedWidth, bool separated)
        {
            int xPoints = wellPointGrid.GetLength(0);
            int yPoints = wellPointGrid.GetLength(1);
            int width = (int)columns * xPoints;
            var selected = new bool[width, rows * yPoints];
            foreach (Point2D well in wells)
            {
                for (int x = 0; x < xPoints; x++)
                {
                    for (int y = 0; y < yPoints; y++)
                    {
                        selected[(well.X * xPoints) + x, (well.Y * yPoints) + y] |= wellPointGrid[x, y];
                    }
                }
            }

            var masks = new List<string>();
            for (int row = 0; row < selected.GetLength(1); row++)
            {
                var mask = new StringBuilder();
                for (int digit = ((width + 3) / 4) - 1; digit >= 0; digit--)
                {
                    int nibble = 0;
                    for (int bit = 0; bit < 4 && (digit * 4) + bit < width; bit++)
                    {
                        nibble |= selected[(digit * 4) + bit, row] ? 1 << bit : 0;
                    }

                    mask.Append(HEX_DIGITS[nibble]);
                }

                masks.Add(fixedWidth ? mask.ToString() : mask.ToString().TrimStart('0').PadLeft(1, '0'));
            }

            string result = string.Join(separated ? " " : string.Empty, masks);
            isTooLong = result.Length > maxLength;
            return result;
        }

        /// <summary>
        /// Gives the well and the well point of a measure point.
        /// </summary>
        public static void ConvertMeasurePointToCellAndPoint(uint measurePointX, uint measurePointY, uint wellXPoints, uint wellYPoints, out uint wellX, out uint wellY, out uint wellPointX, out uint wellPointY)
        {
            wellX = measurePointX / wellXPoints;
            wellY = measurePointY / wellYPoints;
            wellPointX = measurePointX % wellXPoints;
            wellPointY = measurePointY % wellYPoints;
        }
    }
}
