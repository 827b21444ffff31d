// Stand-in for Unity's engine (UnityEngine): coroutines and the things they wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>
    /// Has only isDone, while Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal bool _done;
        private readonly Stack<IEnumerator> _stack = new();
        private object _wait;
        private double _until;
        private int _frame, _step;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool Ready(bool fixedStep) => _wait switch
        {
            WaitForFixedUpdate => fixedStep && _step <= EngineHost._fixedCount,
            _ when fixedStep => false,
            WaitForSeconds => EngineHost._time >= _until - 1e-6,
            Coroutine c => c._done,
            AsyncOperation a => a.isDone,
            _ => EngineHost._frame > _frame
        };

        // Runs to the next yield; a yielded IEnumerator runs inside, synchronously to its first yield.
        internal void Step()
        {
            while (!_done)
            {
                var top = _stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        _done = _stack.Count == 0;
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    _done = true;
                    return;
                }
                _wait = top.Current;
                if (_wait is IEnumerator inner)
                {
                    _stack.Push(inner);
                    continue;
                }
                _frame = EngineHost._frame;
                _until = EngineHost._time + ((_wait as WaitForSeconds)?._seconds ?? 0);
                _step = EngineHost._fixedCount + (EngineHost._inFixed ? 0 : 1);
                return;
            }
        }
    }
}
