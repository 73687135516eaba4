using System;
using System.IO;
using System.Windows;
using GARRETRA.Pdf.Generator;
using WinHost.CSharp;
using Colors = System.Windows.Media.Colors;
using WFDashStyle = System.Drawing.Drawing2D.DashStyle;

namespace PdfAlertExample
{
    /// <summary>
    /// Writes a one-page PDF, then tells where in an Alert and which button dismissed it. WPF runs
    /// on Windows only.
    /// </summary>
    public static class Program
    {
        private const string FontName = "Arial";

        [STAThread]
        public static void Main()
        {
            var app = new Application();
            // VisualListBox and the other controls find their styles among the application's
            // resources.
            string library = typeof(Alert).Assembly.GetName().Name;
            app.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/" + library + ";component/VisualListBoxResources.xaml")
            });

            if (!PdfDocument.IsValidFont(FontName, false, false))
            {
                MessageBox.Show("The font " + FontName + " is not installed.");
                return;
            }

            string path = Path.Combine(Path.GetTempPath(), "PdfAlertExample.pdf");
            string error;
            using (var document = new PdfDocument("PdfAlertExample", "A one-page example"))
            {
                document.StartNewPage();
                document.DrawString("Written with PdfDocument", new Font { Name = FontName, Size = 18, Bold = true },
                    Colors.Black, 72, 72, PdfDocument.TextMode.Fill);

                var block = new Rect(72, 120, 220, 110);
                document.DrawString("This paragraph is wrapped inside the rectangle drawn around it, one word at a time, " +
                    "as wide as the rectangle allows.", new Font { Name = FontName, Size = 11 }, block, PdfDocument.TextMode.Fill);
                document.DrawRectangle(new Pen { Color = Colors.Gray }, block);

                document.FillEllipse(Colors.SteelBlue, 330, 120, 200, 110);
                document.DrawRectangle(new Pen { Color = Colors.DarkRed, Width = 2, DashStyle = WFDashStyle.Dash }, 330, 260, 200, 80);

                error = document.WriteFile(path, null, false);
            }

            var alert = error.Length == 0
                ? new Alert("The PDF file was written.", path, null, WPFAlertButton.Left, "_OK", "_Cancel", "")
                : new Alert("The PDF file could not be written.", error, null, WPFAlertButton.Left, "_OK", "", "");
            alert.AlertCaption = "PdfAlertExample";
            alert.ShowDialog();
            MessageBox.Show("The alert was dismissed with: " +
                (alert.DismissButton == 0 ? "no button" : alert.DismissButton.ToString()));
        }
    }
}
