/*
 * Three class attributes that carry execution-order data: either an absolute order, or a target
 * type plus an offset for running after or before that type. Each allows several instances per
 * class and is inherited by subclasses.
 */
using System;

namespace ExecutionOrderAttributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class ExecutionOrderAttribute : Attribute
    {
        public int order;

        public ExecutionOrderAttribute(int order)
        {
            this.order = order;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class ExecuteAfterAttribute : Attribute
    {
        public Type targetType;
        public int orderIncrease;

        public ExecuteAfterAttribute(Type targetType)
        {
            this.targetType = targetType;
            // The default offset is 10. A usage like orderIncrease = 20 overrides it, because
            // named attribute arguments are applied after the constructor runs.
            this.orderIncrease = 10;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class ExecuteBeforeAttribute : Attribute
    {
        public Type targetType;
        public int orderDecrease;

        public ExecuteBeforeAttribute(Type targetType)
        {
            this.targetType = targetType;
            this.orderDecrease = 10;
        }
    }    
}
