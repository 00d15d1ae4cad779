using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Enterprise.Tests.LWPlatform033
{
	/// <summary>
	/// A service contract answered in the test: each call gives what the function returns for the
	/// operation's name and arguments.
	/// </summary>
	public class FakeService<T> : RealProxy
	{
		private readonly Func<string, object[], object> answer;

		private FakeService(Func<string, object[], object> answer) : base(typeof(T))
		{
			this.answer = answer;
		}

		public static T Create(Func<string, object[], object> answer)
		{
			return (T)new FakeService<T>(answer).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
		}
	}
}
