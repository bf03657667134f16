using System;

namespace Lanteno.Utils.Interfaces.Other
{
    /// <summary>
    /// An interface to pass to a class to make this validateable
    /// </summary>
    public interface ILantenoValidation
    {
        /// <summary>
        /// Validation method passed when passing in as BOValidator
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        string ValidateDateTime(DateTime dt);
    }
}
