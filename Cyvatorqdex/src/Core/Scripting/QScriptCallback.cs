/*
 * Calls a Lua function that QScript generated into its _Q table, holding the engine only weakly so
 * the callback does not keep it alive. The function is looked up by name on the first call and
 * cached. Each call runs under the engine's lock, and Lua errors are translated through the
 * engine's source map.
 */
using System;

using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Scripting
{
	public class QScriptCallback : IQScriptCallback
	{
		public QScriptCallback(QScript environment, QSourceContext context, string name)
		{
			this.environmentRef = new WeakReference<QScript>(environment);
			this.context = context;
			this.name = name;
			function = null;
		}

		public object[] Call(params object[] arguments)
		{
			QScript environment;
			if (environmentRef.TryGetTarget(out environment)) {
				if (function == null) {
					function = environment.GetFunction(name);
					if (function == null) {
						throw new QScriptException(context, string.Format(Cyvator.qdex.Core.CoreResources.CannotResolveCallback_Name, name));
					}
					// Clearing the name marks the lookup as done; later calls use the cached
					// function.
					name = null;
				}
				try {
					lock (environment) {
						return function.Call(arguments);
					}
				}
				catch (NLua.Exceptions.LuaException e) {
					throw environment.GetScriptException(e, context);
				}
			}
			else {
				throw new QScriptException(context, Cyvator.qdex.Core.CoreResources.NoScriptEnvironment);
			}
		}

		private readonly WeakReference<QScript> environmentRef;
		private readonly QSourceContext context;
		private string name;
		private NLua.LuaFunction function;
	}
}
