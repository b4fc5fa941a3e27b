// Stand-in for the Unity engine: AOT.MonoPInvokeCallbackAttribute, which marks a static method that native code
// calls back, naming the delegate type. It only marks the method here.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
