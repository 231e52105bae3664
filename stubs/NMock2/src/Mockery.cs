// Stand-in for the NMock2 mocking library (not served by any registry). Only the members the
// BRADADEX tests call: Mockery, NewMock, Expect/Stub, Method/GetProperty/SetProperty, With, To,
// Will(Return.Value) and VerifyAllExpectationsHaveBeenMet. Mocks of interfaces are transparent
// proxies that answer from the expectations set on them; an unexpected call throws.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;

namespace NMock2
{
    /// <summary>Thrown for an unexpected call, or for expectations left unmet.</summary>
    [Serializable]
    public class ExpectationException : Exception
    {
        public ExpectationException(string message) : base(message)
        {
        }

        protected ExpectationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>Creates mocks and holds the expectations set on them.</summary>
    public class Mockery
    {
        private readonly List<Expectation> expectations = new List<Expectation>();

        public T NewMock<T>()
        {
            return (T)new MockProxy(this, typeof(T)).GetTransparentProxy();
        }

        internal void Add(Expectation expectation)
        {
            expectations.Add(expectation);
        }

        internal object Invoke(object mock, string name, MethodInfo method, object[] args)
        {
            foreach (Expectation expectation in expectations)
            {
                if (expectation.Matches(mock, name, args))
                {
                    return expectation.Perform(method.ReturnType);
                }
            }
            throw new ExpectationException("unexpected invocation of " + Describe(mock, name, args));
        }

        public void VerifyAllExpectationsHaveBeenMet()
        {
            StringBuilder unmet = new StringBuilder();
            foreach (Expectation expectation in expectations)
            {
                if (!expectation.HasBeenMet)
                {
                    unmet.AppendLine("  " + expectation);
                }
            }
            if (unmet.Length > 0)
            {
                throw new ExpectationException("not all expected invocations were performed:" + Environment.NewLine + unmet);
            }
        }

        internal static string Describe(object mock, string name, object[] args)
        {
            string[] texts = new string[args == null ? 0 : args.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i] = args[i] == null ? "null" : args[i].ToString();
            }
            return mock + "." + name + "(" + string.Join(", ", texts) + ")";
        }
    }

    /// <summary>The proxy behind each mock: object members answer locally, the rest go to the mockery.</summary>
    internal class MockProxy : RealProxy
    {
        private readonly Mockery mockery;
        private readonly Type type;

        internal Mockery Mockery
        {
            get { return mockery; }
        }

        public MockProxy(Mockery mockery, Type type) : base(type)
        {
            this.mockery = mockery;
            this.type = type;
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            MethodInfo method = (MethodInfo)call.MethodBase;
            object proxy = GetTransparentProxy();
            try
            {
                object result;
                if (method.DeclaringType == typeof(object))
                {
                    switch (method.Name)
                    {
                        case "Equals": result = ReferenceEquals(proxy, call.Args[0]); break;
                        case "GetHashCode": result = RuntimeHelpers.GetHashCode(this); break;
                        case "GetType": result = type; break;
                        default: result = ToString(); break;
                    }
                }
                else
                {
                    result = mockery.Invoke(proxy, method.Name, method, call.Args);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }

        public override string ToString()
        {
            return "mock " + type.Name;
        }
    }
}
