/*
 * Named collection of guidance tips that the attached Guidance property holds.
 */
using System.Windows;
using Lanteno.Rummage.UI;

namespace Lanteno.Rummage.UI
{
    public class GuidanceTextCollection: System.Collections.ObjectModel.Collection<GuidanceText>
    {
    }
}
