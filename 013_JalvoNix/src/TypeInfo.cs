/*
 * Pairs a Type with a flag for including its subclasses; both are plain settable properties, null
 * and false by default.
 */
using System;

namespace JalvoNix
{
    public class TypeInfo
    {
        bool includeSubClasses;
        public bool IncludeSubClasses
        {
            get { return includeSubClasses; }
            set { includeSubClasses = value; }
        }

       
        Type classType;
        public Type ClassType
        {
            get { return classType; }
            set { classType = value; }
        }
    }
}
