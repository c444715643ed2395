/*
 * Draws an elliptical arc whose color runs through a set of gradient stops. It cuts the arc into
 * short pieces and strokes each piece in a single solid color. OnRender works out how many pieces
 * fit between StartAngle and EndAngle at the given Resolution and asks GetMultiSegmentColorList
 * for exactly that many colors. It then builds each piece as a path arc between two points from
 * GetPointOnEllipse. Changes to size, angles, stroke, stops, resolution or caps invalidate the
 * visual so that the arc is redrawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuaveTro.CPanSouShen.Styles
{
    [System.Windows.Markup.ContentProperty("GradientStops")]
    public class GradientCircle : Control
    {
        #region 属性

        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle", typeof(double), typeof(GradientCircle), new PropertyMetadata((double)0));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        /// <summary>
        /// 终止角
        /// </summary>
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register("EndAngle", typeof(double), typeof(GradientCircle), new PropertyMetadata((double)0));

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }
        /// <summary>
        /// 渐变颜色
        /// </summary>
        public static readonly DependencyProperty GradientStopsProperty = DependencyProperty.Register("GradientStops", typeof(GradientStopCollection), typeof(GradientCircle), new PropertyMetadata(null));

        public GradientStopCollection GradientStops
        {
            get { return (GradientStopCollection)GetValue(GradientStopsProperty); }
            set { SetValue(GradientStopsProperty, value); }
        }
        /// <summary>
        /// 线条宽度
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(GradientCircle), new PropertyMetadata((double)10));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
        /// <summary>
        /// 渐变精度
        /// </summary>
        public static readonly DependencyProperty ResolutionProperty = DependencyProperty.Register("Resolution", typeof(double), typeof(GradientCircle), new PropertyMetadata((double)1,
            new PropertyChangedCallback((s, e) =>
            {
                var gradientCircle = s as GradientCircle;
                if (gradientCircle != null)
                {
                    // Values over 180 are rejected by writing the old value back. The cap keeps
                    // each drawn piece within about half a turn, which the fixed large-arc flag of
                    // 0 in OnRender relies on.
                    if ((double)e.NewValue > 180)
                    {
                        gradientCircle.Resolution = (double)e.OldValue;
                    }
                }
            })));

        public double Resolution
        {
            get { return (double)GetValue(ResolutionProperty); }
            set { SetValue(ResolutionProperty, value); }
        }
        /// <summary>
        /// 起始类型
        /// </summary>
        public static readonly DependencyProperty StrokeStartLineCapProperty = DependencyProperty.Register("StrokeStartLineCap", typeof(PenLineCap), typeof(GradientCircle), new PropertyMetadata(PenLineCap.Flat));

        public PenLineCap StrokeStartLineCap
        {
            get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); }
            set { SetValue(StrokeStartLineCapProperty, value); }
        }
        /// <summary>
        /// 停止类型
        /// </summary>
        public static readonly DependencyProperty StrokeEndLineCapProperty = DependencyProperty.Register("StrokeEndLineCap", typeof(PenLineCap), typeof(GradientCircle), new PropertyMetadata(PenLineCap.Flat));

        public PenLineCap StrokeEndLineCap
        {
            get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); }
            set { SetValue(StrokeEndLineCapProperty, value); }
        }
        #endregion

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == Control.WidthProperty || e.Property == Control.HeightProperty || e.Property == StartAngleProperty || e.Property == EndAngleProperty || e.Property == StrokeThicknessProperty || e.Property == GradientStopsProperty || e.Property == ResolutionProperty || e.Property == StrokeStartLineCapProperty || e.Property == StrokeEndLineCapProperty)
            {
                this.InvalidateVisual();
            }
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);


            // Nothing is drawn for an empty sweep, for a missing or empty set of stops, for a zero
            // stroke, or for a control that has no measured size.
            if (StartAngle == EndAngle || GradientStops == null || GradientStops.Count == 0 || StrokeThickness == 0) return;
            if (double.IsNaN(this.ActualWidth) || double.IsNaN(this.ActualHeight) || this.ActualWidth == 0 || this.ActualHeight == 0) return;
            if (this.ActualWidth < StrokeThickness || this.ActualHeight < StrokeThickness)
            {
                // A stroke wider than the control is clamped to half its smaller side. Because
                // StrokeThickness is one of the watched properties, this assignment also queues
                // another render.
                StrokeThickness = Math.Min(this.ActualWidth / 2, this.ActualHeight / 2);
            }


            //确定切割数量
            int count = (int)Math.Ceiling(Math.Abs((EndAngle - StartAngle) / Resolution));

            //获取平均分布颜色列表
            List<Color> colorList = GetMultiSegmentColorList(GradientStops, count);


            //是否是顺时针
            int isClockwise = EndAngle > StartAngle ? 1 : 0;
            // For StartAngle 0, EndAngle 100 and Resolution 30, count is ceiling(100/30) = 4 and
            // offset is +30. When EndAngle is below StartAngle, offset turns negative and the
            // pieces run the other way.
            double offset = isClockwise == 1 ? Resolution : -Resolution;


            //分隔初始圆弧
            //开始对圆弧进行切割
            for (int i = 0; i < count; i++)
            {
                //当前切割的起始角度
                double startAngle = StartAngle + i * offset + (offset > 0 ? -0.5 : 0.5);

                //当前切割的终止角度
                double endAngle = offset > 0 ? Math.Min(StartAngle + (i + 1) * offset, EndAngle) : Math.Max(StartAngle + (i + 1) * offset, EndAngle);


                //模拟图形
                var T = StrokeThickness / 2;
                // Each piece starts half a degree back into the previous one so that neighbouring
                // strokes overlap and no seam shows, and the last piece is clamped to EndAngle.
                // The example above gives the pieces -0.5 to 30, 29.5 to 60, 59.5 to 90 and 89.5
                // to 100. The semi-axes a and b are reduced by the stroke so that the whole stroke
                // stays inside the bounds.
                var a = (this.ActualWidth - StrokeThickness) / 2;
                var b = (this.ActualHeight - StrokeThickness) / 2;

                var p1 = GetPointOnEllipse(a, b, startAngle);
                var p2 = GetPointOnEllipse(a, b, endAngle);

                // Points come back relative to the centre, so adding a + T and b + T shifts them
                // into control coordinates. Invariant formatting keeps the decimal point a dot in
                // every culture, so Geometry.Parse can read the path.
                Geometry geo = Geometry.Parse(FormattableString.Invariant($"M{p1.X + a + T},{p1.Y + b + T} ") +
                    FormattableString.Invariant($"A{a},{b} ") +
                    FormattableString.Invariant($"0,0,{isClockwise} ") +
                    FormattableString.Invariant($"{p2.X + a + T},{p2.Y + b + T}"));

                Pen pen = new Pen(new SolidColorBrush(colorList[i]), StrokeThickness);

                // Only the first piece gets the start cap and only the last piece gets the end
                // cap. When count is 1 the else branch is skipped, so that single piece gets only
                // the start cap.
                if (i == 0)
                {
                    pen.StartLineCap = StrokeStartLineCap;
                }
                else if (i == count - 1)
                {
                    pen.EndLineCap = StrokeEndLineCap;
                }

                drawingContext.DrawGeometry(null, pen, geo);
            }
        }
        /// <summary>
        /// 获取单段渐变颜色列表
        /// </summary>
        /// <param name="startColor">渐变颜色1</param>
        /// <param name="endColor">渐变颜色2</param>
        /// <param name="count">生成的颜色总数</param>
        /// <param name="isIncludingEndColor">渐变的颜色是否包含最后一个颜色</param>
        /// <returns>颜色列表</returns>
        public static List<Color> GetSingleSegmentColorList(Color startColor, Color endColor, int count, bool isIncludingEndColor = false)
        {
            // Interpolates each channel linearly, dividing the steps by count, or by count - 1
            // when the end color is included. With a red gap of 255 and count 4, the red values
            // are 0, 63, 127, 191 without the end color and 0, 85, 170, 255 with it. A count of 0
            // gives an empty list.
            List<Color> colorList = new List<Color>();

            int A_Gap = endColor.A - startColor.A;
            int R_Gap = endColor.R - startColor.R;
            int G_Gap = endColor.G - startColor.G;
            int B_Gap = endColor.B - startColor.B;

            for (int i = 0; i < count; i++)
            {
                Color c = Color.FromArgb(
                    (byte)(startColor.A + (int)((double)i / (isIncludingEndColor ? count - 1 : count) * A_Gap)),
                    (byte)(startColor.R + (int)((double)i / (isIncludingEndColor ? count - 1 : count) * R_Gap)),
                    (byte)(startColor.G + (int)((double)i / (isIncludingEndColor ? count - 1 : count) * G_Gap)),
                    (byte)(startColor.B + (int)((double)i / (isIncludingEndColor ? count - 1 : count) * B_Gap)));
                colorList.Add(c);
            }

            return colorList;
        }
        /// <summary>
        /// 获取多段渐变颜色列表
        /// </summary>
        public static List<Color> GetMultiSegmentColorList(GradientStopCollection gradientStopCollection, int totalCount)
        {
            // Maps the stop offsets to positions in a list of totalCount colors and fills each
            // span between neighbouring positions. The spans add up to totalCount, so there is one
            // color per arc piece. First throws on an empty collection, and OnRender returns early
            // when there are no stops.
            List<int> countList = new List<int>();
            List<Color> colorValueList = new List<Color>();

            var gradientStops = gradientStopCollection.OrderBy(a => a.Offset);

            foreach (var gradientStop in gradientStops)
            {
                colorValueList.Add(gradientStop.Color);

                // Offsets are clamped to the range 0..1 and truncated to a position, so offset 0.5
                // with totalCount 90 gives 45.
                var offset = Math.Max(0, gradientStop.Offset);
                offset = Math.Min(1, offset);

                countList.Add((int)(totalCount * offset));
            }

            // Copies of the first and last colors are added at positions 0 and totalCount so that
            // the arc stays flat before the first stop and after the last. One stop at 0.5 with
            // totalCount 10 gives positions 0, 5, 10, all with the same color.
            if (countList.First() != 0)
            {
                countList.Insert(0, 0);
                colorValueList.Insert(0, colorValueList.First());
            }

            if (countList.Last() != totalCount)
            {
                countList.Add(totalCount);
                colorValueList.Add(colorValueList.Last());
            }


            List<Color> colorList = new List<Color>();

            for (int i = 0; i < countList.Count - 1; i++)
            {
                int pairCount = countList[i + 1] - countList[i];

                // Only the final span includes its end color, so the last piece lands exactly on
                // the last stop and shared boundaries are not counted twice.
                var singleSegmentList = GetSingleSegmentColorList(colorValueList[i], colorValueList[i + 1], pairCount, i == countList.Count - 2);

                colorList.AddRange(singleSegmentList);
            }
            return colorList;
        }




        public static double GetRadian(double angle)
        {
            return angle / 180 * Math.PI;
        }

        public static Point GetPointOnEllipse(double majorAxis, double minorAxis, double angle)
        {
            // Returns the point, relative to the centre, where a ray at the given angle meets an
            // ellipse with horizontal semi-axis majorAxis and vertical semi-axis minorAxis.
            Point p = new Point();

            // Angles of 90 or 270 plus any multiple of 360 have an undefined tangent, so they are
            // handled directly. The value must match exactly, so 90.0001 takes the general formula
            // instead.
            if ((90 - angle) % 360 == 0)
            {
                p.X = 0;
                p.Y = minorAxis;
            }

            else if ((270 - angle) % 360 == 0)
            {
                p.X = 0;
                p.Y = -minorAxis;
            }

            else
            {
                double radian = GetRadian(angle);
                // Combining y = x tan(angle) with x²/a² + y²/b² = 1 gives |x| = ab / sqrt(b² + a²
                // tan²), and the sign then follows cos. For example, angle 180 with a = 4 gives x
                // = -4 and y ≈ 0.
                p.X = (majorAxis * minorAxis) / Math.Sqrt(Math.Pow(minorAxis, 2) + Math.Pow(majorAxis * Math.Tan(radian), 2));
                p.X = p.X * (Math.Cos(radian) > 0 ? 1 : -1);
                p.Y = p.X * Math.Tan(radian);
            }

            return p;
        }

    }
}
