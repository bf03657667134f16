using System;
using System.ComponentModel;
using Lanteno.Utils.Interfaces.Other;

namespace Lanteno.Utils.Interfaces.Repository
{
    /// <summary>
    /// A persistent object used for the repository pattern and storing in the repository object.
    /// </summary>
    public interface IBaseObj : ISimpleBaseObj, INotifyPropertyChanged, IEditableObject, ICustomTypeDescriptor, IComparable, IDataErrorInfo
    {        
        /// <summary>
        /// Does this object fit the passed in query params, if so its pure managed code no need to hit database
        /// Example: BaseObject.Fit("Oid = 1 and CreatedDateTime < '06/28/2009'") - well you get the idea
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        bool Fit(string condition);

        /// <summary>
        /// Evaluate the aggregate function and return the value, you must be in the object before you can use this
        /// You cannot evaluate aggregates against newly created objects. Aggregates can be evaluated against loaded and deleted objects.
        /// </summary>
        /// <param name="memberName"></param>
        /// <returns></returns>
        object EvaluateAlias(string memberName);

        /// <summary>
        /// Evaluate the expression and return the value ensure that you are in the object before directly using anything here otherwise method is like manual fit method
        /// This method requires session and servicability of your object so use the method with caution.
        /// Note that Evaluate(String) uses the Fit(String) method. This means that Evaluate(String) does not invoke SQL for the object and only works within the object's execution session. 
        /// You cannot evaluate against newly created objects. The same restriction applies to Evaluate(String) as to Fit(String). 
        /// Evaluate(String) is not thread static for XafObject. 
        /// The Evaluate(String) method is a shortcut for making Fit(String) and BoolValue calls to return a boolean result of the Fit(String) method. 
        /// You call Evaluate(String) to switch  the general meaning of the method: Fit(String) asks a question (does the object fit?) while Evaluate(String) evaluates a boolean expression and returns the result.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        object Evaluate(string expression);

        /// <summary>
        /// Am i marked deleted?
        /// </summary>
        bool IsDeleted { get; }

        /// <summary>
        /// Am i currently loading into the database
        /// </summary>
        bool IsLoading { get; }

        /// <summary>
        /// Are we a new object?
        /// </summary>
        bool IsNew { get; }

        /// <summary>
        /// Attempt to set a property by name to a new value
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="newValue"></param>
        void SetMemberValue(string propertyName, object newValue);

        /// <summary>
        /// Used for BindList so we do not have to use reflection to get values, uses DynamicMethod to Create IL at runtime on the fly for maximum speed.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        object GetMemberValue(string propertyName);

        /// <summary>
        /// Validate a business object using pre defined rules
        /// </summary>
        ILantenoValidation BOValidator { get; set; }
    }    
}
