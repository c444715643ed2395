/*
 * Draws an elliptical arc whose colour follows a gradient along its length. It splits the sweep
 * from StartAngle to EndAngle into pieces of Resolution degrees and strokes each piece in one
 * solid colour. OnRender works out the piece count and asks GetMultiSegmentColorList for one
 * colour per piece; that method shares the pieces among the gradient stops and fills each span
 * with GetSingleSegmentColorList. GetPointOnEllipse places each piece's end points. Angles are in
 * degrees from the positive x axis, and because WPF's y axis points down, rising angles turn
 * clockwise on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace QuaveTro.BingDuChaSha.Styles;
/// <summary>
/// Markup placed inside the element is assigned to GradientStops.
/// </summary>
[ContentProperty("GradientStops")]
public class GradientCircle : Control
{
    public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
    "StartAngle", typeof(double), typeof(GradientCircle), new PropertyMetadata(0D));
    public double StartAngle
    {
        get { return (double)GetValue(StartAngleProperty); }
        set { SetValue(StartAngleProperty, value); }
    }

    public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(
        "EndAngle", typeof(double), typeof(GradientCircle), new PropertyMetadata(0D));

    public double EndAngle
    {
        get { return (double)GetValue(EndAngleProperty); }
        set { SetValue(EndAngleProperty, value); }
    }

    public static readonly DependencyProperty GradientStopsProperty = DependencyProperty.Register(
        "GradientStops", typeof(GradientStopCollection), typeof(GradientCircle), new PropertyMetadata(null));

    public GradientStopCollection GradientStops
    {
        get { return (GradientStopCollection)GetValue(GradientStopsProperty); }
        set { SetValue(GradientStopsProperty, value); }
    }

    public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
        "StrokeThickness", typeof(double), typeof(GradientCircle), new PropertyMetadata(10D));

    public double StrokeThickness
    {
        get { return (double)GetValue(StrokeThicknessProperty); }
        set { SetValue(StrokeThicknessProperty, value); }
    }

    /// <summary>
    /// Degrees per drawn piece. A new value above 180 is put back to the old one, because each
    /// piece is drawn with the small-arc flag and so cannot sweep more than half the ellipse.
    /// </summary>
    public static readonly DependencyProperty ResolutionProperty = DependencyProperty.Register(
        "Resolution", typeof(double), typeof(GradientCircle), new PropertyMetadata(1D, (s, e) =>
            {
                var gradientEllipse = s as GradientCircle;
                if (gradientEllipse != null)
                {
                    if ((double)e.NewValue > 180)
                    {
                        gradientEllipse.Resolution = (double)e.OldValue;
                    }
                }
            }));

    public double Resolution
    {
        get { return (double)GetValue(ResolutionProperty); }
        set { SetValue(ResolutionProperty, value); }
    }

    public static readonly DependencyProperty StrokeStartLineCapProperty = DependencyProperty.Register(
        "StrokeStartLineCap", typeof(PenLineCap), typeof(GradientCircle), new PropertyMetadata(PenLineCap.Flat));

    public PenLineCap StrokeStartLineCap
    {
        get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); }
        set { SetValue(StrokeStartLineCapProperty, value); }
    }

    public static readonly DependencyProperty StrokeEndLineCapProperty = DependencyProperty.Register(
        "StrokeEndLineCap", typeof(PenLineCap), typeof(GradientCircle), new PropertyMetadata(PenLineCap.Flat));

    public PenLineCap StrokeEndLineCap
    {
        get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); }
        set { SetValue(StrokeEndLineCapProperty, value); }
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // None of these properties is registered with render-affecting metadata, so every input
        // OnRender reads is listed here to force a redraw.
        if (e.Property == WidthProperty ||
            e.Property == HeightProperty ||
            e.Property == StartAngleProperty ||
            e.Property == EndAngleProperty ||
            e.Property == StrokeThicknessProperty ||
            e.Property == GradientStopsProperty ||
            e.Property == ResolutionProperty ||
            e.Property == StrokeStartLineCapProperty ||
            e.Property == StrokeEndLineCapProperty)
        {
            InvalidateVisual();
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        // There is nothing to draw for an empty sweep, missing stops or a zero stroke. The stop
        // check also protects GetMultiSegmentColorList, whose First() throws on an empty
        // collection.
        if (StartAngle == EndAngle || GradientStops == null || GradientStops.Count == 0 || StrokeThickness == 0)
            return;
        if (double.IsNaN(ActualWidth) ||
            double.IsNaN(ActualHeight) ||
            ActualWidth == 0 ||
            ActualHeight == 0)
            return;
        if (ActualWidth < StrokeThickness ||
            ActualHeight < StrokeThickness)
        {
            // A stroke wider than the control is shrunk to half of its smaller side. Writing the
            // property goes through OnPropertyChanged and so causes another render.
            StrokeThickness = Math.Min(ActualWidth / 2, ActualHeight / 2);
        }

        // Example: StartAngle 0, EndAngle 100 and Resolution 30 give Ceiling(3.33) = 4 pieces.
        int count = (int)Math.Ceiling(Math.Abs((EndAngle - StartAngle) / Resolution));

        var colorList = GetMultiSegmentColorList(GradientStops, count);

        // Used both as the sweep flag in the path string and to pick the sign of the step.
        int isClockWise = EndAngle > StartAngle ? 1 : 0;

        double step = isClockWise == 1 ? Resolution : -Resolution;

        for (int i = 0; i < count; i++)
        {

            // Each piece starts half a degree back inside the previous one, so neighbouring
            // strokes overlap.
            double angle0 = StartAngle + (i * step) + (step > 0 ? -0.5 : 0.5);
            // Clamped to EndAngle so the last piece stops there. In the example above the pieces
            // end at 30, 60, 90 and 100.
            double angle1 = step > 0 ? Math.Min(StartAngle + ((i + 1) * step), EndAngle) : Math.Max(StartAngle + ((i + 1) * step), EndAngle);

            double halfThickness = StrokeThickness / 2;
            // Semi-axes of the stroke's centre line, inset by half the thickness so the stroke
            // stays inside the control. majorAxis is always the horizontal one, whichever is
            // longer.
            double majorAxis = (this.ActualWidth - StrokeThickness) / 2;
            double minorAxis = (this.ActualHeight - StrokeThickness) / 2;
            Point p0 = GetPointOnEllipse(majorAxis, minorAxis, angle0);
            Point p1 = GetPointOnEllipse(majorAxis, minorAxis, angle1);
            // Points come back relative to the centre, so adding the semi-axis plus half the
            // thickness moves them into control coordinates. For example, width 200 and thickness
            // 10 put the centre at x = 95 + 5 = 100. The path moves to p0 and draws one arc to p1
            // with rotation 0, small-arc flag 0 and the sweep flag.
            var geometry = Geometry.Parse(FormattableString.Invariant($"M{p0.X + majorAxis + halfThickness},{p0.Y + minorAxis + halfThickness} ") + FormattableString.Invariant($"A{majorAxis},{minorAxis} ") + FormattableString.Invariant($"0,0,{isClockWise} ") + FormattableString.Invariant($"{p1.X + majorAxis + halfThickness},{p1.Y + minorAxis + halfThickness}"));
            Pen pen = new Pen(new SolidColorBrush(colorList[i]), StrokeThickness);
            // Caps are set only at the outer ends of the whole arc; inner pieces keep the Pen's
            // default flat caps.
            if (i == 0)
            {
                pen.StartLineCap = StrokeStartLineCap;
            }
            else if (i == count - 1)
            {
                pen.EndLineCap = StrokeEndLineCap;
            }

            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }

    /// <summary>
    /// Interpolates each channel linearly with the fraction i / count, or i / (count - 1) when the
    /// end colour must be included. For a red channel going from 0 to 200 in 4 steps this gives 0,
    /// 50, 100, 150 without the end colour and 0, 66, 133, 200 with it.
    /// </summary>
    public static List<Color> GetSingleSegmentColorList(Color startColor, Color endColor, int count, bool isIncludingEndColor = false)
    {
        List<Color> ColorList = new List<Color>();

        int aStep = endColor.A - startColor.A;
        int rStep = endColor.R - startColor.R;
        int gStep = endColor.G - startColor.G;
        int bStep = endColor.B - startColor.B;

        for (int i = 0; i < count; i++)
        {
            Color c = Color.FromArgb((byte)(startColor.A + (int)(((double)i / (isIncludingEndColor ? count - 1 : count)) * aStep)),
                (byte)(startColor.R + (int)(((double)i / (isIncludingEndColor ? count - 1 : count)) * rStep)),
                (byte)(startColor.G + (int)(((double)i / (isIncludingEndColor ? count - 1 : count)) * gStep)),
                (byte)(startColor.B + (int)(((double)i / (isIncludingEndColor ? count - 1 : count)) * bStep)));
            ColorList.Add(c);
        }
        return ColorList;
    }

    /// <summary>
    /// Each stop offset, clamped to 0..1, becomes an index out of totalCount. Index 0 and
    /// totalCount are padded with the first and last colours when missing, and only the final span
    /// includes its end colour, so exactly totalCount colours result. Example: with totalCount 10,
    /// red at 0.2 and blue at 1 give indices 0, 2 and 10, which yield two red entries followed by
    /// eight entries running from red to blue.
    /// </summary>
    public static List<Color> GetMultiSegmentColorList(GradientStopCollection gradientStopCollection, int totalCount)
    {
        List<int> countList = new List<int>();
        List<Color> colorList = new List<Color>();
        var ordered = gradientStopCollection.OrderBy(a => a.Offset);
        foreach (var i in ordered)
        {
            colorList.Add(i.Color);
            double offsetPercentage = Math.Max(0, i.Offset);
            offsetPercentage = Math.Min(1, offsetPercentage);
            countList.Add((int)((totalCount * offsetPercentage)));
        }
        if (countList.First() != 0)
        {
            countList.Insert(0, 0);
            colorList.Insert(0, colorList.First());
        }

        if (countList.Last() != totalCount)
        {
            countList.Add(totalCount);
            colorList.Add(colorList.Last());
        }

        List<Color> colors = new List<Color>();

        for (var i = 0; i < countList.Count - 1; i++)
        {
            var count = countList[i + 1] - countList[i];
            var currentColors = GetSingleSegmentColorList(colorList[i], colorList[i + 1], count, (i == countList.Count - 2));
            colors.AddRange(currentColors);
        }
        return colors;
    }

    public static double GetRadian(double angle)
    {
        return angle / 180.0 * Math.PI;
    }
    /// <summary>
    /// 根据椭圆的长轴、短轴和角度计算椭圆上的点的坐标
    /// </summary>
    /// <param name="majorAxis">椭圆的长轴长度</param>
    /// <param name="minorAxis">椭圆的短轴长度</param>
    /// <param name="angle">点在椭圆上的角度</param>
    /// <returns>椭圆上的点的坐标</returns>
    public static Point GetPointOnEllipse(double majorAxis, double minorAxis, double angle)
    {
        // The angle is the direction of the point as seen from the centre, so x = a·b / sqrt(b² +
        // a²·tan²) and y = x·tan. For a = 100, b = 50 and 45° this gives x = y ≈ 44.72. The modulo
        // tests also catch angles a whole turn away, such as 450 or -270.
        Point point = new Point();
        // 这两种情况会导致正切值不存在，需要特殊处理
        if ((90 - angle) % 360 == 0)
        {
            point.X = 0;
            point.Y = minorAxis;
        }
        else if ((270 - angle) % 360 == 0)
        {
            point.X = 0;
            point.Y = -minorAxis;
        }
        else
        {
            // 将角度转换为弧度
            double radian = GetRadian(angle);
            // 计算点的坐标
            point.X = majorAxis * minorAxis /
           Math.Sqrt(Math.Pow(minorAxis, 2) + Math.Pow(majorAxis * Math.Tan(radian), 2));
            // Tan loses the quadrant, so the sign of cos decides whether the point lies left or
            // right of the centre.
            point.X *= Math.Cos(radian) > 0 ? 1 : -1;
            point.Y = point.X * Math.Tan(radian);
        }
        return point;
    }





}
