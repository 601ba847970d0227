/*
 * Wraps a stack of screens, adding a Peek that returns null when empty and raising StackChanged
 * after every push and pop. Count and Contains pass straight through to the underlying stack. The
 * class keeps no other state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    class ScreenStack
    {
        #region Member

        //自訂委派
        internal delegate void StackChangeEvent();
        //堆疊事件
        internal event StackChangeEvent StackChanged;

        #endregion

        #region Actual Member

        /// <summary>
        /// The top is the most recently pushed screen. Push does not check Contains, so the same
        /// screen can appear twice.
        /// </summary>
        private Stack<ScreenBase> m_ScreenStack;

        #endregion

        #region Public Method

        internal ScreenStack()
        {
            m_ScreenStack = new Stack<ScreenBase>();
        }

        /// <summary>
        /// 堆疊數目
        /// </summary>
        internal Int32 Count
        {
            get
            {
                return m_ScreenStack.Count;
            }
        }

        /// <summary>
        /// 窺視堆疊
        /// </summary>
        internal ScreenBase Peek()
        {
            // Returns null on an empty stack instead of throwing, so callers must check the
            // result.
            if (m_ScreenStack.Count > 0)
            {
                return m_ScreenStack.Peek();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 彈出堆疊
        /// </summary>
        internal ScreenBase Pop()
        {
            // Unlike Peek, there is no empty check here. Popping an empty Stack<T> throws
            // InvalidOperationException before StackChanged is raised.
            ScreenBase scRet = m_ScreenStack.Pop();
            // Raised only after the stack has changed, so handlers see the new top. The null check
            // skips it when no handler is attached.
            if (StackChanged != null)
            {
                StackChanged();
            }
            return scRet;
        }

        /// <summary>
        /// 壓入堆疊
        /// </summary>
        /// <param name="screen"></param>
        internal void Push(ScreenBase screen)
        {
            m_ScreenStack.Push(screen);

            if (StackChanged != null)
            {
                StackChanged();
            }
        }

        /// <summary>
        /// 指出某項是否位於堆疊中
        /// </summary>
        /// <param name="screen"></param>
        internal Boolean Contains(ScreenBase screen)
        {
            return m_ScreenStack.Contains(screen);
        }

        #endregion
    }
}
