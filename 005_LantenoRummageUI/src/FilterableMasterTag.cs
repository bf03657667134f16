/*
 * Represents a top-level filter entry built from either a repository tag or a type tag, exposing a
 * readable description and a replaceable collection of child entries. Description first looks for
 * a DescriptionAttribute on the tag's hard-coded type value, then falls back to the tag's hash,
 * then to the type tag's name. Replacing ChildTags notifies listeners through the expression-based
 * RaisePropertyChanged helper, which resolves the property name from the lambda.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System;
using Lanteno.Rummage.Interfaces.Repository;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Lanteno.Rummage.UI
{
    public class FilterableMasterTag : INotifyPropertyChanged
    {
        ObservableCollection<FilterableChildTag> childTags;
        
        public ISimpleTag BaseTag { get; set; }

        public ITypeTag TypeTag { get; set; }

        public string Description
        {
            get
            {
                if (BaseTag != null)
                {
                    // Looks up a field on the runtime type of the value whose name equals the
                    // value's text. For an enum value this finds the declared member, so its
                    // attributes can be read.
                    FieldInfo fi = BaseTag.RummageHardCodedMasterTagType.GetType().GetField(BaseTag.RummageHardCodedMasterTagType.ToString());
                    if (fi != null)
                    {
                        var attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if (attributes.Length > 0)
                        {
                            return ((DescriptionAttribute)attributes[0]).Description;
                        }
                    }
                    // Reached when no matching field or no DescriptionAttribute is found. BaseTag
                    // still takes precedence over TypeTag here, even without a description.
                    return BaseTag.HashOfTagData;
                }
                else if (TypeTag != null)
                {
                    return TypeTag.TypeName;
                }
                return null;
            }
        }

        public ObservableCollection<FilterableChildTag> ChildTags
        {
            get { return childTags; }
            set
            {
                // Compares references: assigning the same collection instance raises nothing,
                // while a different instance, even one with equal items, raises one change for
                // "ChildTags".
                if (childTags != value)
                {
                    childTags = value;
                    this.RaisePropertyChanged(() => ChildTags);
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string name)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (null != propertyChanged)
            {
                try
                {
                    propertyChanged(this, new PropertyChangedEventArgs(name));
                }
                catch
                {
                }
            }
        }

        public void RaisePropertyChanged<TValue>(Expression<Func<TValue>> propertySelector)
        {
            var memberExpression = propertySelector.Body as MemberExpression;
            if (memberExpression != null)
                this.RaisePropertyChanged(memberExpression.Member.Name);
        }
        #endregion

        public override string ToString()
        {
            if (BaseTag != null)
            {
                // The Description part can itself be the hash text when no attribute exists,
                // giving the tag followed by " - '<hash>'".
                return string.Format("{0} - '{1}'", BaseTag, Description);
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
