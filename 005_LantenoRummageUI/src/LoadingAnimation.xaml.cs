/*
 * Builds a stepped highlight animation in the constructor from the Line shapes on the canvas, with
 * one key frame per line spaced one second apart. Each frame lengthens and brightens the current
 * line, sets its two neighbours slightly shorter, and dims two others.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lanteno.Rummage.UI;
using Lanteno.Utils.LoggingCore;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Interaction logic for LoadingAnimation.xaml
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            try
            {

                InitializeComponent();

                KeyTime keyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0));
                // Every canvas child is cast to Line below and targeted by its Name, so the canvas
                // must hold only named Line shapes.
                int lineCount = this.canvas.Children.Count;

                // Frame i starts at i seconds, so with 8 lines the frames sit at 0 to 7 seconds
                // and the 8-second duration leaves the last frame showing for one second.
                this.frameAnim.Duration = new Duration(TimeSpan.FromSeconds(lineCount));

                for (int i = 0; i < lineCount; i++)
                {
                    var frame = new Frame();
                    this.frameAnim.Frames.Add(frame);
                    frame.KeyTime = keyTime;
                    keyTime = KeyTime.FromTimeSpan(keyTime.TimeSpan + TimeSpan.FromSeconds(1.0));
                    frame.Add(new Setter(System.Windows.Shapes.Line.Y2Property, "-14", ((System.Windows.Shapes.Line)(this.canvas.Children[(i + lineCount - 1) % lineCount])).Name));
                    frame.Add(new Setter(System.Windows.Shapes.Line.Y2Property, "-16", ((System.Windows.Shapes.Line)(this.canvas.Children[(i % lineCount)])).Name));
                    frame.Add(new Setter(System.Windows.Shapes.Line.Y2Property, "-14", ((System.Windows.Shapes.Line)(this.canvas.Children[(i + 1) % lineCount])).Name));

                    frame.Add(new Setter(System.Windows.Controls.Control.OpacityProperty, "0.2", ((System.Windows.Shapes.Line)(this.canvas.Children[(i + lineCount - 4) % lineCount])).Name));
                    frame.Add(new Setter(System.Windows.Controls.Control.OpacityProperty, "1", ((System.Windows.Shapes.Line)(this.canvas.Children[(i % lineCount)])).Name));
                    frame.Add(new Setter(System.Windows.Controls.Control.OpacityProperty, "0.2", ((System.Windows.Shapes.Line)(this.canvas.Children[(i + 1) % lineCount])).Name));

                }
                this.frameAnim.Render();
            }
            catch (Exception e)
            {
                // Any failure, such as a canvas child that is not a Line, is swallowed so
                // construction still finishes; the message is traced only when SendToDebugView is
                // set.
                if (LantenoLoggingCore.SendToDebugView)
                {
                    System.Diagnostics.Trace.WriteLine("Startup of animation exception " + e.Message);
                }
            }
        }

    }
}
