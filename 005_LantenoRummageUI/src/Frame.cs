using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Lanteno.Rummage.UI
{
    /// <summary>
    /// One frame of a FrameAnimation: the property values, given as setters on named elements,
    /// that apply from its KeyTime on.
    /// </summary>
    public class Frame
    {
        private readonly List<Setter> setters = new List<Setter>();

        public KeyTime KeyTime { get; set; }

        public IList<Setter> Setters
        {
            get { return setters; }
        }

        public void Add(Setter setter)
        {
            setters.Add(setter);
        }
    }
}
