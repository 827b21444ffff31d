/*
 * Sample MonoBehaviours whose Start methods only log words naming the run order the attributes are
 * set up to give.
 */
using ExecutionOrderAttributes;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ExecutionOrderAttributes.Example
{
    public class Script1 : MonoBehaviour
    {
        void Start()
        {
            Debug.Log("Second");
        }
    }

    [ExecuteBefore(typeof(Script1))]
    public class Script2 : MonoBehaviour
    {
        void Start()
        {
            Debug.Log("First");
        }
    }

    [ExecutionOrder(100)]
    public class Script3 : MonoBehaviour
    {
        void Start()
        {
            Debug.Log("Third");
        }
    }

    /// <summary>
    /// orderIncrease = 20 is set after the constructor's default of 10, and stacking two
    /// ExecuteAfter attributes works because AllowMultiple is true.
    /// </summary>
    [ExecuteAfter(typeof(Script3), orderIncrease = 20)]
    [ExecuteAfter(typeof(Script2))]
    public class Script4 : MonoBehaviour
    {
        void Start()
        {
            Debug.Log("Fourth");
        }
    }
}
