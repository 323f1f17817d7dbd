/*
 * Two WPF template selectors pick a DataTemplate for a PersonTypeViewModel in person search
 * results, one for the list item and one for its content. Each tests IsStudent, then IsStaff, then
 * IsVisitor, so a person with more than one flag set gets the first match. Templates are looked up
 * by resource key from the container element, searching its resource scope upward.
 * Non-PersonTypeViewModel items, non-FrameworkElement containers and persons with no flag set fall
 * back to the base selector.
 */
#nullable disable
using System.Windows;
using System.Windows.Controls;

namespace UserManager
{
    public class PersonSearchItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource needs a FrameworkElement, so any other container goes to the base
            // selector.
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is ViewModel.PersonTypeViewModel)
            {
                ViewModel.PersonTypeViewModel person = item as ViewModel.PersonTypeViewModel;

                if (person != null)
                {
                    if (person.IsStudent)
                    {
                        // FindResource throws if the key is missing from the resource scope, and
                        // the as cast gives null if the resource is not a DataTemplate.
                        return element.FindResource("StudentSearchItem") as DataTemplate;
                    }
                    else if (person.IsStaff)
                    {
                        return element.FindResource("StaffSearchItem") as DataTemplate;
                    }
                    else if (person.IsVisitor)
                    {
                        return element.FindResource("VisitorsSearchItem") as DataTemplate;
                    }
                    else
                    {
                        return base.SelectTemplate(item, container);
                    }
                }
                else
                {
                    return base.SelectTemplate(item, container);
                }
            }
            else
            {
                return base.SelectTemplate(item, container);
            }
        }
    }

    /// <summary>
    /// Uses the same selection rules as the selector above, but with the keys for the content
    /// templates. Keeping the flag order the same in both keeps the item and content templates
    /// matched.
    /// </summary>
    public class PersonSearchContentTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null && item is ViewModel.PersonTypeViewModel)
            {
                ViewModel.PersonTypeViewModel person = item as ViewModel.PersonTypeViewModel;

                if (person != null)
                {
                    if (person.IsStudent)
                    {
                        return element.FindResource("StudentSearchContent") as DataTemplate;
                    }
                    else if (person.IsStaff)
                    {
                        return element.FindResource("StaffSearchContent") as DataTemplate;
                    }
                    else if (person.IsVisitor)
                    {
                        return element.FindResource("VisitorsSearchContent") as DataTemplate;
                    }
                    else
                    {
                        return base.SelectTemplate(item, container);
                    }
                }
                else
                {
                    return base.SelectTemplate(item, container);
                }
            }
            else
            {
                return base.SelectTemplate(item, container);
            }
        }
    }
}
