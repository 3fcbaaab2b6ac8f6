/*
 * Builds the display text for a grid layout: a fixed string when the layout is empty, otherwise
 * either formatted dimension text or the bare caption. Dimension text passes columns and rows
 * through GeometryHelper.ConvertSize twice (modes 0 and 1), then the raw counts and scale.
 */
using System;

namespace App
{
    class LayoutDescription
    {
        public int Columns, Rows, Scale;
        public string Caption;
        public bool ShowDimensions, IsEmpty;
        public LayoutDescription(int columns, int rows, int scale, string caption, bool showDimensions, bool isEmpty)
        {
            this.Columns = columns;
            this.Rows = rows;
            this.Scale = scale;
            this.Caption = caption;
            this.ShowDimensions = showDimensions;
            this.IsEmpty = isEmpty;
        }
        public string Describe()
        {
            if (IsEmpty)
            {
                return StringTable.GetStr(8772);
            }
            else if (ShowDimensions)
            {
                string format = StringTable.GetStr(8795);
                // Format arguments by index: 0–1 converted columns and rows in mode 0, 2–3 in mode
                // 1, 4–5 raw columns and rows, 6 scale.
                string dimensions = string.Format(format, GeometryHelper.ConvertSize(Columns, 0, Scale), GeometryHelper.ConvertSize(Rows, 0, Scale), GeometryHelper.ConvertSize(Columns, 1, Scale), GeometryHelper.ConvertSize(Rows, 1, Scale), Columns, Rows, Scale);
                // Null, empty or whitespace-only captions return the dimension text alone;
                // otherwise the trimmed caption is combined with it.
                if (Caption != null)
                {
                    if (Caption.Length > 0)
                    {
                        if (Caption.Trim().Length > 0)
                        {
                            return string.Format(StringTable.GetStr(8993), dimensions, Caption.Trim());
                        }
                    }
                }
                return dimensions;
            }
            else
            {
                // Returns Caption untouched, so this can be null or padded.
                return Caption;
            }
        }
    }
}
