// Stand-in for the WPF Toolkit's System.Windows.Controls.AutoCompleteBox (the toolkit is not
// served by any registry): a text box that, as the user types, drops down the items of
// ItemsSource whose text starts with what was typed, and selects the one picked.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// A text box with suggestions taken from ItemsSource. An item's text is its ToString().
    /// </summary>
    [TemplatePart(Name = "Text", Type = typeof(TextBox))]
    [TemplatePart(Name = "Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "Selector", Type = typeof(ListBox))]
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            "SearchText", typeof(string), typeof(AutoCompleteBox), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(AutoCompleteBox));

        private TextBox textBox;
        private Popup popup;
        private ListBox selector;

        /// <summary>
        /// Set while the control itself writes the text box, so that only the user's typing counts
        /// as a search.
        /// </summary>
        private bool updatingTextBox;

        /// <summary>
        /// Set while typing selects the item that matches the text, so the text is left as typed.
        /// </summary>
        private bool selectingFromText;

        static AutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteBox), new FrameworkPropertyMetadata(typeof(AutoCompleteBox)));
        }

        /// <summary>
        /// Raised when SelectedItem changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// The text in the box.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The text the user typed, which the suggestions are filtered by; a picked suggestion
        /// changes Text but not SearchText.
        /// </summary>
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            private set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// The item picked from the suggestions, or the item whose text equals the typed text.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The items the suggestions are taken from.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (textBox != null)
            {
                textBox.TextChanged -= textBox_TextChanged;
                textBox.PreviewKeyDown -= textBox_PreviewKeyDown;
            }
            if (selector != null)
            {
                selector.PreviewMouseLeftButtonUp -= selector_PreviewMouseLeftButtonUp;
            }

            base.OnApplyTemplate();
            textBox = GetTemplateChild("Text") as TextBox;
            popup = GetTemplateChild("Popup") as Popup;
            selector = GetTemplateChild("Selector") as ListBox;

            if (textBox != null)
            {
                SetTextBoxText(Text);
                textBox.TextChanged += textBox_TextChanged;
                textBox.PreviewKeyDown += textBox_PreviewKeyDown;
            }
            if (selector != null)
            {
                selector.PreviewMouseLeftButtonUp += selector_PreviewMouseLeftButtonUp;
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AutoCompleteBox)d).SetTextBoxText((string)e.NewValue);
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            if (!box.selectingFromText && e.NewValue != null)
            {
                box.Text = ItemText(e.NewValue);
            }

            IList removed = e.OldValue == null ? new object[0] : new[] { e.OldValue };
            IList added = e.NewValue == null ? new object[0] : new[] { e.NewValue };
            box.RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removed, added));
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            if (box.popup != null && box.popup.IsOpen)
            {
                box.ShowSuggestions();
            }
        }

        private static string ItemText(object item)
        {
            return item == null ? string.Empty : item.ToString();
        }

        private void SetTextBoxText(string text)
        {
            if (textBox != null && textBox.Text != (text ?? string.Empty))
            {
                updatingTextBox = true;
                textBox.Text = text ?? string.Empty;
                textBox.CaretIndex = textBox.Text.Length;
                updatingTextBox = false;
            }
        }

        /// <summary>
        /// The user typed: the typed text becomes the search, the matching items drop down, and
        /// an item whose text equals the typed text is selected.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updatingTextBox)
            {
                return;
            }

            Text = textBox.Text;
            SearchText = textBox.Text;
            List<object> matches = ShowSuggestions();

            selectingFromText = true;
            SelectedItem = matches.FirstOrDefault(item => string.Equals(ItemText(item), SearchText, StringComparison.CurrentCultureIgnoreCase));
            selectingFromText = false;
        }

        /// <summary>
        /// Fills the drop-down with the items whose text starts with SearchText, and opens it when
        /// there are any.
        /// </summary>
        private List<object> ShowSuggestions()
        {
            string search = SearchText ?? string.Empty;
            List<object> matches = new List<object>();
            if (search.Length > 0 && ItemsSource != null)
            {
                matches.AddRange(ItemsSource.Cast<object>().Where(item => ItemText(item).StartsWith(search, StringComparison.CurrentCultureIgnoreCase)));
            }

            if (selector != null)
            {
                selector.ItemsSource = matches;
            }
            if (popup != null)
            {
                popup.IsOpen = matches.Count > 0;
            }
            return matches;
        }

        /// <summary>
        /// Down and Up move through the suggestions, Enter picks the highlighted one, Escape closes
        /// the list.
        /// </summary>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (popup == null || selector == null || !popup.IsOpen)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Down:
                    selector.SelectedIndex = Math.Min(selector.SelectedIndex + 1, selector.Items.Count - 1);
                    selector.ScrollIntoView(selector.SelectedItem);
                    e.Handled = true;
                    break;
                case Key.Up:
                    selector.SelectedIndex = Math.Max(selector.SelectedIndex - 1, 0);
                    selector.ScrollIntoView(selector.SelectedItem);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (selector.SelectedItem != null)
                    {
                        Pick(selector.SelectedItem);
                    }
                    break;
                case Key.Escape:
                    popup.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        private void selector_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            ListBoxItem container = source == null ? null : ItemsControl.ContainerFromElement(selector, source) as ListBoxItem;
            if (container != null)
            {
                Pick(selector.ItemContainerGenerator.ItemFromContainer(container));
            }
        }

        /// <summary>
        /// Takes a suggestion: it becomes SelectedItem, its text the box's text, and the typing
        /// goes on in the box.
        /// </summary>
        private void Pick(object item)
        {
            popup.IsOpen = false;
            SelectedItem = item;
            Text = ItemText(item);
            if (textBox != null)
            {
                textBox.Focus();
            }
        }
    }
}
