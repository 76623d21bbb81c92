using System;

namespace GarreLix.Resources
{
    /// <summary>
    /// A document schema attribute denot the class which is used to generate the Cipher File or
    /// Skeckup shedule files, as such files, itself the file schema is treat as the Document Schema.
    /// The Document Schema Attribute is used to tag the file schema
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed  class DocumentSchemaAttribute : Attribute
    {
        #region FUNCTIONS
        /// <summary>
        /// Constructor used to declare the Document Schema Attribute
        /// </summary>
        public DocumentSchemaAttribute()
        {
        }
        #endregion
    }
}
