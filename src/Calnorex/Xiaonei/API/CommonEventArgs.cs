/*
 * Generic event data carrying one or two values; the one-value form is read-only after
 * construction, and Account uses it to pass a URL.
 */
using System;

namespace Calnorex.Xiaonei.API
{
    public class CommonEventArgs<T> : EventArgs
    {
        public T Data { get; private set; }

        public CommonEventArgs(T data)
        {
            Data = data;
        }
    }

    public class CommonEventArgs<T, M> : EventArgs
    {
        public T Data1 { get; set; }
        public M Data2 { get; set; }

        public CommonEventArgs(T data1, M data2)
        {
            Data1 = data1;
            Data2 = data2;
        }
    }
}
