using LANTENO.Utils.LoggingCore;
using Lanteno.Utils.Interfaces.Other;
using Lanteno.Utils.Interfaces.Repository;
using Lanteno.Rummage.Business;

namespace Lanteno.Rummage.Business
{
    /// <summary>
    /// Common validation routines
    /// </summary>
    public class ValidateRummage<T> : ILantenoValidation where T : IBaseObj
    {
    }
}
