using System;
using System.Runtime.Remoting.Messaging;

namespace Brimeto.Csi.Common
{
    // Runs a call in the background through delegate BeginInvoke/EndInvoke: the callback
    // is called when the call ends, the state is the IAsyncResult's AsyncState, and
    // EndMethod waits for the call and rethrows what it threw.
    public static class AsyncHelper
    {
        public static IAsyncResult BeginMethod<TResult>(Func<TResult> method, AsyncCallback callBack, object state)
        {
            return method.BeginInvoke(callBack, state);
        }

        public static IAsyncResult BeginMethod<T1, TResult>(Func<T1, TResult> method, T1 arg1, AsyncCallback callBack, object state)
        {
            return BeginMethod<TResult>(() => method(arg1), callBack, state);
        }

        public static IAsyncResult BeginMethod(Action method, AsyncCallback callBack, object state)
        {
            return method.BeginInvoke(callBack, state);
        }

        public static IAsyncResult BeginMethod<T1>(Action<T1> method, T1 arg1, AsyncCallback callBack, object state)
        {
            return BeginMethod(() => method(arg1), callBack, state);
        }

        public static IAsyncResult BeginMethod<T1, T2>(Action<T1, T2> method, T1 arg1, T2 arg2, AsyncCallback callBack, object state)
        {
            return BeginMethod(() => method(arg1, arg2), callBack, state);
        }

        public static TResult EndMethod<TResult>(IAsyncResult asyncResult)
        {
            return ((Func<TResult>)((AsyncResult)asyncResult).AsyncDelegate).EndInvoke(asyncResult);
        }

        public static void EndMethod(IAsyncResult asyncResult)
        {
            ((Action)((AsyncResult)asyncResult).AsyncDelegate).EndInvoke(asyncResult);
        }
    }
}
