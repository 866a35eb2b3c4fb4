/*
 * These are helpers for building WPF data bindings in code. The source-only overloads create
 * one-way or two-way Binding objects. The target overloads also attach an optional converter and
 * bind to the main property of a TextBlock, TextBox, CheckBox or ComboBox. That property comes
 * from CommonDependencyProperty, which is also what ClearCommonBinding removes.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace lanbevo
{
    class BindingUtils
    {
        public static Binding OneWayBinding(object source, string property)
        {
            Binding b = new Binding();
            b.Source = source;
            b.Path = new PropertyPath(property);
            b.Mode = BindingMode.OneWay;
            return b;
        }

        /// <summary>
        /// The source updates on every property change, for example each keystroke in a TextBox,
        /// rather than on lost focus. NotifyOnSourceUpdated makes the target raise SourceUpdated
        /// after each push.
        /// </summary>
        public static Binding TwoWayBinding(object source, string property, ValidationRule validationRule)
        {
            Binding b = new Binding();
            b.Source = source;
            b.Path = new PropertyPath(property);
            b.Mode = BindingMode.TwoWay;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            b.NotifyOnSourceUpdated = true;
            if (validationRule != null)
            {
                b.ValidationRules.Add(validationRule);
            }
            return b;
        }

        /// <summary>
        /// Matches exact types only, so a subclass of any of the four controls falls through to
        /// NotSupportedException.
        /// </summary>
        public static DependencyProperty CommonDependencyProperty(DependencyObject target)
        {
            if (target.GetType().Equals(typeof(TextBlock)))
            {
                return TextBlock.TextProperty;
            }
            if (target.GetType().Equals(typeof(TextBox)))
            {
                return TextBox.TextProperty;
            }
            if (target.GetType().Equals(typeof(CheckBox)))
            {
                return CheckBox.IsCheckedProperty;
            }
            if (target.GetType().Equals(typeof(ComboBox)))
            {
                return ComboBox.SelectedItemProperty;
            }
            throw new NotSupportedException("Unexpected binding target: " + target.GetType().Name);
        }

        /// <summary>
        /// The converter must be set before SetBinding, because a binding cannot be changed once it
        /// is in use.
        /// </summary>
        private static Binding TargetBinding(DependencyObject target, Binding binding, IValueConverter conv)
        {
            if (conv != null)
            {
                binding.Converter = conv;
            }
            BindingOperations.SetBinding(target, CommonDependencyProperty(target), binding);
            return binding;
        }

        public static Binding OneWayBinding(DependencyObject target, object source, string property)
        {
            Binding binding = OneWayBinding(source, property);
            return TargetBinding(target, binding, null);
        }

        public static Binding OneWayBinding(DependencyObject target, object source, string property, IValueConverter conv)
        {
            Binding binding = OneWayBinding(source, property);
            return TargetBinding(target, binding, conv);
        }

        public static Binding TwoWayBinding(DependencyObject target, object source, string property)
        {
            Binding binding = TwoWayBinding(source, property, null);
            return TargetBinding(target, binding, null);
        }

        /// <summary>
        /// Same as the two-way overload above but without a validation rule; the converter alone is
        /// attached.
        /// </summary>
        public static Binding TwoWayBinding(DependencyObject target, object source, string property, IValueConverter conv)
        {
            Binding binding = TwoWayBinding(source, property, null);
            return TargetBinding(target, binding, conv);
        }

        public static Binding TwoWayBinding(DependencyObject target, object source, string property, IValueConverter conv, ValidationRule validationRule)
        {
            Binding binding = TwoWayBinding(source, property, validationRule);
            return TargetBinding(target, binding, conv);
        }

        /// <summary>
        /// Removes only the binding on the control's main property; other bindings on the target
        /// stay in place.
        /// </summary>
        public static void ClearCommonBinding(DependencyObject target)
        {
            BindingOperations.ClearBinding(target, CommonDependencyProperty(target));
        }
    }
}
