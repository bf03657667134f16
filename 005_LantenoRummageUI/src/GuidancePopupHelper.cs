/*
 * Shows guidance popups beside WPF elements, one at a time. Setting the attached Guidance property
 * registers each tip in a static registry keyed by name and hooks its element's click, load or
 * visibility event. Load and visibility events queue the tip, and the queue head opens as a popup
 * unless one is already open, popups are hidden or the main window is inactive. Each shown tip's
 * name is added to the GuidanceRead setting, and names found there mark tips closed at
 * registration or when Container is set. All state is static, and Container must be set before any
 * popup opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Controls;
using Lanteno.Rummage.Interfaces.Other;
using Unity;
using System.Windows.Input;

namespace Lanteno.Rummage.UI
{
    public class GuidancePopupHelper
    {
        /// <summary>
        /// Every registered tip across the application, keyed by Name; GuidanceSet throws on a
        /// repeated name.
        /// </summary>
        public static Dictionary<string, GuidanceText> Guidance = new Dictionary<string, GuidanceText>();

        /// <summary>
        /// Tips waiting to be shown, in arrival order; only the head is considered, and a shown tip
        /// stays here until the user closes it, so it can reopen after the window regains focus.
        /// </summary>
        public static List<GuidanceText> QueuedForDisplay = new List<GuidanceText>();
        /// <summary>
        /// The open tip and its popup; null means nothing is shown, and while it is set no other
        /// queued tip opens.
        /// </summary>
        public static KeyValuePair<GuidanceText, GuidancePopup>? Displaying = null;
        private static IUnityContainer container;

        public static IUnityContainer Container
        {
            get { return container; }
            set
            {
                // Assigning a container at once marks registered tips as closed if the settings
                // list them as read, which covers elements whose Guidance was set before the
                // container existed.
                container = value;
                SetDisplayedStatus();
            }
        }
        /// <summary>
        /// Replaces the registry so names can be registered again; the queue and Displaying are not
        /// touched.
        /// </summary>
        public static void ClearGuidance()
        {
            Guidance = new Dictionary<string, GuidanceText>();
        }
        private static bool GuidanceRead(string name)
        {
            IRummageSettings settings = Container.Resolve<IRummageSettings>();
            // Periods are stripped, then the string splits on commas, semicolons and spaces, e.g.
            // "intro;search,filter" gives intro, search and filter.
            var listOfRead = settings.GuidanceRead.Replace(".", "").Split(',', ';', ' ').ToList();

            return listOfRead.Contains(name);
        }
        /// <summary>
        /// Appends the name and writes the list back joined with semicolons, e.g. "a;b" plus "c"
        /// gives "a;b;c". A name already in the list is not added again.
        /// </summary>
        private static void MarkGuidanceRead(string name)
        {
            IRummageSettings settings = Container.Resolve<IRummageSettings>();
            var listOfRead = settings.GuidanceRead.Replace(".", "").Split(',', ';', ' ').ToList();
            if (listOfRead.Contains(name))
            {
                return;
            }

            listOfRead.Add(name);
            if (listOfRead.Count == 1)
            {
                settings.GuidanceRead = name;
            }
            else
            {
                settings.GuidanceRead = string.Join(";", listOfRead);
            }
        }
        private static void SetDisplayedStatus()
        {
            var listOfRead = new List<string>();
            // Without a container the list stays empty, so no tip is marked closed.
            if (Container != null)
            {
                IRummageSettings settings = Container.Resolve<IRummageSettings>();
                listOfRead = settings.GuidanceRead.Replace(".", "").Split(',', ';', ' ').ToList();

            }
            foreach (var kvp in Guidance)
            {
                if (listOfRead.Contains(kvp.Value.Name))
                {
                    kvp.Value.HasBeenClosed = true;
                }
            }
        }

        /// <summary>
        /// Attached property holding an element's GuidanceTextCollection; the default is null, and
        /// GuidanceSet runs whenever the value changes.
        /// </summary>
        public static DependencyProperty GuidanceProperty =
          DependencyProperty.RegisterAttached("Guidance",
          typeof(GuidanceTextCollection),
          typeof(GuidancePopupHelper),
          new FrameworkPropertyMetadata(null, GuidanceSet));


        private static void GuidanceSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {


            GuidanceTextCollection gt = e.NewValue as GuidanceTextCollection;

            // A null or empty collection registers nothing.
            if (gt != null && gt.Any())
            {

                
                foreach (GuidanceText gtext in gt)
                {
                    var listOfRead = new List<string>();
                    if (Container != null)
                    {
                        IRummageSettings settings = Container.Resolve<IRummageSettings>();
                        listOfRead = settings.GuidanceRead.Replace(".", "").Split(',', ';', ' ').ToList();
                    }
                    // Each tip is bound to the element carrying the property; event senders are
                    // later compared with this element to find the tip.
                    gtext.Control = d as FrameworkElement;
                    // Names must be unique across the whole application because the registry is
                    // static, so setting the same collection twice throws unless ClearGuidance ran
                    // in between.
                    if (Guidance.ContainsKey(gtext.Name))
                    {
                        throw new Exception("Guidance names must be unique");
                    }
                    Guidance.Add(gtext.Name, gtext);
                    if(listOfRead.Contains(gtext.Name))
                    {
                        gtext.HasBeenClosed = true;
                    }

                    // Only the handler for the tip's own trigger is attached.
                    if (gtext.Trigger == GuidanceTriggersEnum.Click)
                    {
                        gtext.Control.PreviewMouseLeftButtonUp += Control_MouseLeftButtonUp;
                    }
                    else if (gtext.Trigger == GuidanceTriggersEnum.Load)
                    {
                        gtext.Control.Loaded += Control_Loaded;
                    }
                    else if (gtext.Trigger == GuidanceTriggersEnum.Visible)
                    {
                        gtext.Control.IsVisibleChanged += Control_IsVisibleChanged;
                    }


                }
            }
        }

        /// <summary>
        /// Each handler forwards the sender with the trigger kind it stands for.
        /// </summary>
        private static void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            DisplayGuidance(sender, GuidanceTriggersEnum.Visible);
        }

        private static void Control_Loaded(object sender, RoutedEventArgs e)
        {

            DisplayGuidance(sender, GuidanceTriggersEnum.Load);
        }

        private static void Control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            DisplayGuidance(sender, GuidanceTriggersEnum.Click);
        }

        public static void DisplayQueuedGuidance()
        {
            // Only the queue head is examined; while a popup is showing nothing happens until
            // popup_Closed calls this again.
            var queued = QueuedForDisplay.FirstOrDefault();
            if (queued != null && Displaying == null)
            {
                // A closed head is dropped and the next one tried, e.g. queue [A closed, B]
                // removes A and then shows B.
                if(queued.HasBeenClosed)
                {
                    QueuedForDisplay.Remove(queued);
                    DisplayQueuedGuidance();
                    return;
                }
                DisplayGuidance(queued);
            }
        }


        private static void DisplayGuidance(object sender,GuidanceTriggersEnum trigger)
        {
            // Picks the first registered tip for this element and trigger that is not closed; with
            // no match, FirstOrDefault yields a default pair whose Value is null.
            var gtext = Guidance.Where(g => g.Value.Trigger == trigger && g.Value.Control == sender && !g.Value.HasBeenClosed).FirstOrDefault().Value;
            if(gtext != null)
            {
                // A tip already on screen is not queued again.
                if (Displaying == null || gtext != Displaying.Value.Key)
                {
                    // Only load and visibility triggers enqueue; for a click nothing is added
                    // here, and the call below only tries to show the existing queue head.
                    if (trigger == GuidanceTriggersEnum.Load || trigger == GuidanceTriggersEnum.Visible)
                    {
                        QueuedForDisplay.Add(gtext);
                    }
                }
            }
            DisplayQueuedGuidance();
        }

        private static void DisplayGuidance(GuidanceText gt)
        {
            //don't display if popups are hidden
            if (gt == null || HidePopups || !DrawPopups)
            {
                return;
            }

            // No popup is created in the designer.
            if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
            {
                return;
            }
            if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
            {
                return;
            }
                GuidancePopup popup = new GuidancePopup();
                // Displaying is set before the popup opens, which stops DisplayQueuedGuidance from
                // opening a second one.
                Displaying = new KeyValuePair<GuidanceText,GuidancePopup>(gt, popup);

                // Text wraps at a width of 300.
                popup.ControlContent = new TextBlock() { Text = gt.Text, MaxWidth = 300, TextWrapping = TextWrapping.Wrap };
                // Attach it to the element

                popup.PlacementTarget = gt.Control;

                // Right pop-up the popup using a converter

                MultiBinding mb = new MultiBinding();
                // The target's width and the popup content's width both feed
                // RightAlignToolTipConverter with 40, so the horizontal offset is recomputed
                // whenever either width changes.
                mb.Bindings.Add(new Binding()
                {
                    Path = new PropertyPath("PlacementTarget.ActualWidth"),
                    RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                });
                mb.Bindings.Add(new Binding()
                {
                    Path = new PropertyPath("ControlContent.ActualWidth"),
                    RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                });
                mb.Converter = new RightAlignToolTipConverter(40);

                popup.SetBinding(Popup.HorizontalOffsetProperty, mb);

                // Pop-up
                popup.IsOpen = true;

                // Closing chains to the next queued tip through popup_Closed.
                popup.Closed += popup_Closed;
                
                
                // The first shown tip locates the main window and hooks its events once.
                bindMainWindowEvents(gt);
                // The name is stored as read when shown, not when closed, so the tip counts as
                // closed in the next session even if the user never closed it; in this session it
                // stays eligible until closed.
                MarkGuidanceRead(gt.Name);
        }

        private static bool drawPopups = true;

        /// <summary>
        /// False while the main window is inactive. Turning it on shows the queue head; turning it
        /// off closes the open popup and clears Displaying, but the tip stays queued and not
        /// closed, so it reopens later.
        /// </summary>
        private static bool DrawPopups
        {
            get { return drawPopups; }
            set
            {
                if (drawPopups != value)
                {
                    drawPopups = value;
                    if (value)
                    {
                        DisplayQueuedGuidance();
                    }
                    else
                    {
                        if (Displaying != null)
                        {
                            Displaying.Value.Value.IsOpen = false;
                        }
                        Displaying = null;
                    }
                }
            }
        }


        /// <summary>
        /// Both fields are static, so only the window found from the first displayed tip is
        /// watched.
        /// </summary>
        private static Window mainWindow;
        private static bool mainWindowHasBeenBound = false;
        private static void bindMainWindowEvents(GuidanceText gt)
        {
            if (mainWindow == null)
            {
                // If no Window ancestor is found, the lookup is repeated on the next display.
                mainWindow = gt.Control.GetVisualAncestors().FirstOrDefault(c => c is Window) as Window;
            }

            if (mainWindow != null && !mainWindowHasBeenBound)
            {
                mainWindow.Activated += mainWindow_Activated;
                mainWindow.Deactivated += mainWindow_Deactivated;
                mainWindow.SizeChanged += mainWindow_SizeChanged;
                mainWindow.LocationChanged += mainWindow_LocationChanged;
                mainWindowHasBeenBound = true;
            }
        }
        private static void mainWindow_LocationChanged(object sender, EventArgs e)
        {
            updatePopupsIfShown();
        }

        /// <summary>
        /// Turning drawing off and on again closes the open popup and reopens the queue head, so it
        /// is placed against the moved or resized window; when drawing is already off, nothing
        /// happens.
        /// </summary>
        private static void updatePopupsIfShown()
        {
            if (DrawPopups)
            {
                DrawPopups = false;
                DrawPopups = true;
            }

        }
        private static void mainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updatePopupsIfShown();
        }
        /// <summary>
        /// Deactivation closes the popup; activation reopens the queue head.
        /// </summary>
        private static void mainWindow_Deactivated(object sender, EventArgs e)
        {
            DrawPopups = false;
        }

        private static void mainWindow_Activated(object sender, EventArgs e)
        {
            DrawPopups = true;
        }
        /// <summary>
        /// Marks the shown tip closed and takes it out of the queue so it does not reopen this
        /// session, then clears Displaying so the queue can move on.
        /// </summary>
        public static void UserClosedPopup()
        {
            if (Displaying != null)
            {
                Displaying.Value.Key.HasBeenClosed = true;
                if (QueuedForDisplay.Contains(Displaying.Value.Key))
                {
                    QueuedForDisplay.Remove(Displaying.Value.Key);
                }
            }
            Displaying = null;
        }
        private static bool hidePopups = false;

        /// <summary>
        /// Public switch: true closes the open popup, false shows the queue head; as with
        /// DrawPopups, a hidden tip stays queued.
        /// </summary>
        public static bool HidePopups
        {
            get { return hidePopups; }
            set
            {
                if (hidePopups != value)
                {
                    hidePopups = value;
                    if (value)
                    {
                        if (Displaying != null)
                        {
                            Displaying.Value.Value.IsOpen = false;
                        }
                        Displaying = null;
                    }
                    else
                    {
                        DisplayQueuedGuidance();
                    }
                }
            }
        }
        private static void popup_Closed(object sender, EventArgs e)
        {
            DisplayQueuedGuidance();

        }

        /// <summary>
        /// Static Get/Set pair that lets XAML use the attached Guidance property on any UIElement.
        /// </summary>
        public static void SetGuidance(UIElement element, GuidanceTextCollection value)
        {
            element.SetValue(GuidanceProperty, value);

        }

        public static GuidanceTextCollection GetGuidance(UIElement element)
        {
            return (GuidanceTextCollection)element.GetValue(GuidanceProperty);

        }
    }
}
