// Stand-in for the NMock2 mocking library: the expectation syntax (Expect, Stub, Return).
using System;
using System.Collections.Generic;

namespace NMock2
{
    /// <summary>What a matched call does.</summary>
    public interface IAction
    {
        object Invoke();
    }

    public static class Return
    {
        private class ReturnValueAction : IAction
        {
            private readonly object value;

            public ReturnValueAction(object value)
            {
                this.value = value;
            }

            public object Invoke()
            {
                return value;
            }
        }

        public static IAction Value(object value)
        {
            return new ReturnValueAction(value);
        }
    }

    /// <summary>Starts an expectation that must be met exactly once.</summary>
    public static class Expect
    {
        public static ExpectationBuilder Once
        {
            get { return new ExpectationBuilder(1); }
        }
    }

    /// <summary>Starts an expectation that may be met any number of times, including none.</summary>
    public static class Stub
    {
        public static ExpectationBuilder On(object mock)
        {
            return new ExpectationBuilder(-1).On(mock);
        }
    }

    /// <summary>One expected call: the mock, the member name, the arguments and the action.</summary>
    public class Expectation
    {
        private readonly int times;
        private int count;
        internal object Mock;
        internal string Name;
        internal object[] Arguments;
        internal IAction Action;

        internal Expectation(int times)
        {
            this.times = times;
        }

        internal bool HasBeenMet
        {
            get { return times < 0 || count >= times; }
        }

        internal bool Matches(object mock, string name, object[] args)
        {
            if (!ReferenceEquals(mock, Mock) || name != Name || (times >= 0 && count >= times))
            {
                return false;
            }
            if (Arguments == null)
            {
                return true;
            }
            if (args.Length != Arguments.Length)
            {
                return false;
            }
            for (int i = 0; i < args.Length; i++)
            {
                if (!ReferenceEquals(args[i], Arguments[i]) && !Equals(Arguments[i], args[i]))
                {
                    return false;
                }
            }
            return true;
        }

        internal object Perform(Type returnType)
        {
            count++;
            if (Action != null)
            {
                return Action.Invoke();
            }
            return returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
        }

        public override string ToString()
        {
            return (times < 0 ? "stub " : "expected " + times + " time(s), called " + count + ": ")
                + Mockery.Describe(Mock, Name, Arguments ?? new object[0]);
        }
    }

    /// <summary>The fluent syntax that fills in an expectation and registers it with the mock's mockery.</summary>
    public class ExpectationBuilder
    {
        private readonly Expectation expectation;

        internal ExpectationBuilder(int times)
        {
            expectation = new Expectation(times);
        }

        public ExpectationBuilder On(object mock)
        {
            MockProxy proxy = System.Runtime.Remoting.RemotingServices.GetRealProxy(mock) as MockProxy;
            if (proxy == null)
            {
                throw new ArgumentException("not a mock: " + mock);
            }
            expectation.Mock = mock;
            proxy.Mockery.Add(expectation);
            return this;
        }

        public ExpectationBuilder Method(string name)
        {
            expectation.Name = name;
            return this;
        }

        public ExpectationBuilder GetProperty(string name)
        {
            expectation.Name = "get_" + name;
            expectation.Arguments = new object[0];
            return this;
        }

        public ExpectationBuilder SetProperty(string name)
        {
            expectation.Name = "set_" + name;
            return this;
        }

        public ExpectationBuilder To(object value)
        {
            expectation.Arguments = new object[] { value };
            return this;
        }

        public ExpectationBuilder With(params object[] arguments)
        {
            expectation.Arguments = arguments;
            return this;
        }

        public void Will(IAction action)
        {
            expectation.Action = action;
        }
    }
}
