// Stand-in for SharpVectors' SvgViewbox, written from this project's callers (SecurityManger's
// MainWindow.xaml and MianCrols.xaml): only the members they use. The Svg package draws the image.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Svg;

[assembly: XmlnsDefinition("http://sharpvectors.codeplex.com/svgc/", "SharpVectors.Converters")]

namespace SharpVectors.Converters
{
    /// <summary>Shows the SVG resource at Source (an application or pack URI), scaled to fit.</summary>
    public class SvgViewbox : Viewbox
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(Uri), typeof(SvgViewbox),
            new PropertyMetadata(null, (d, e) => ((SvgViewbox)d).Load((Uri)e.NewValue)));

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private void Load(Uri source)
        {
            Child = null;
            if (source == null) return;
            using (var svg = Application.GetResourceStream(source).Stream)
            using (var bitmap = SvgDocument.Open<SvgDocument>(svg).Draw())
            using (var png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                png.Position = 0;
                Child = new Image { Source = BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad) };
            }
        }
    }
}
