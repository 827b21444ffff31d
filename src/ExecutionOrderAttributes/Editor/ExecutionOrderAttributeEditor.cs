using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;

namespace ExecutionOrderAttributes.Editor
{
    /// <summary>
    /// After each compile, sets every runtime script's execution order from its order attributes.
    /// </summary>
    [InitializeOnLoad]
    public static class ExecutionOrderAttributeEditor
    {
        static ExecutionOrderAttributeEditor()
        {
            var orders = new Dictionary<Type, int>();
            foreach (var script in MonoImporter.GetAllRuntimeMonoScripts())
            {
                var type = script.GetClass();
                if (type == null)
                {
                    continue;
                }

                var order = GetOrder(type, orders);
                if (MonoImporter.GetExecutionOrder(script) != order)
                {
                    MonoImporter.SetExecutionOrder(script, order);
                }
            }
        }

        /// <summary>
        /// ExecutionOrder wins, then the latest ExecuteAfter, then the earliest ExecuteBefore;
        /// a class with none runs at 0.
        /// </summary>
        private static int GetOrder(Type type, Dictionary<Type, int> orders)
        {
            if (orders.TryGetValue(type, out var order))
            {
                return order;
            }

            // Placeholder, so that a cycle of attributes ends instead of recursing forever.
            orders[type] = 0;

            var fixedOrders = type.GetCustomAttributes(typeof(ExecutionOrderAttribute), true).Cast<ExecutionOrderAttribute>().ToList();
            var afters = type.GetCustomAttributes(typeof(ExecuteAfterAttribute), true).Cast<ExecuteAfterAttribute>().ToList();
            var befores = type.GetCustomAttributes(typeof(ExecuteBeforeAttribute), true).Cast<ExecuteBeforeAttribute>().ToList();

            if (fixedOrders.Any())
            {
                order = fixedOrders[0].order;
            }
            else if (afters.Any())
            {
                order = afters.Max(a => GetOrder(a.targetType, orders) + a.orderIncrease);
            }
            else if (befores.Any())
            {
                order = befores.Min(b => GetOrder(b.targetType, orders) - b.orderDecrease);
            }

            orders[type] = order;
            return order;
        }
    }
}
