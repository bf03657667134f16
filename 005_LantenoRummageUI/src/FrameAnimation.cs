using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media.Animation;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// Plays its frames one after the other, over and over: at each frame's KeyTime the frame's
    /// setters are applied to the elements they name. The elements are found by name from where
    /// this element sits, so it is placed beside them.
    /// </summary>
    public class FrameAnimation : FrameworkElement
    {
        private readonly Collection<Frame> frames = new Collection<Frame>();

        /// <summary>
        /// The length of one pass through the frames.
        /// </summary>
        public Duration Duration { get; set; }

        public Collection<Frame> Frames
        {
            get { return frames; }
        }

        /// <summary>
        /// Builds one discrete key frame per setter and starts the repeating storyboard. Setter
        /// values given as text are converted to the property's type.
        /// </summary>
        public void Render()
        {
            var storyboard = new Storyboard() { Duration = Duration, RepeatBehavior = RepeatBehavior.Forever };
            foreach (var frame in Frames)
            {
                foreach (var setter in frame.Setters)
                {
                    object value = setter.Value;
                    var text = value as string;
                    if (text != null && setter.Property.PropertyType != typeof(string))
                    {
                        value = TypeDescriptor.GetConverter(setter.Property.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, text);
                    }
                    var animation = new ObjectAnimationUsingKeyFrames();
                    animation.KeyFrames.Add(new DiscreteObjectKeyFrame(value, frame.KeyTime));
                    Storyboard.SetTargetName(animation, setter.TargetName);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(setter.Property));
                    storyboard.Children.Add(animation);
                }
            }
            storyboard.Begin(this, true);
        }
    }
}
