/*
 * Sets up an NLua engine with the numerics types, delegate adapters, redirected io and os
 * functions and enum tables, then builds Lua source from nested scopes and runs it. Callers push
 * scopes, add variables, script fragments and callbacks, and then pop. Each scope keeps separate
 * declaration and body buffers plus a map from its body lines to source contexts. Popping a nested
 * scope splices it into its parent inside a do…end block and shifts its line maps. Popping the
 * root wraps everything in one block, runs it under the chunk name "script" and keeps the final
 * map, so Lua error lines can be traced back to source contexts.
 */
using NLua;
using NLua.Exceptions;
using NLua.Method;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Unity;

namespace Cyvator.qdex.Core.Scripting
{
	/// <summary>
	/// After construction, every engine access goes through lock(this), the same monitor
	/// QScriptCallback takes, so scope execution and callback calls are serialized on the engine.
	/// </summary>
	public class QScript: IQScript
	{
		/// <summary>
		/// The order matters: the CLR import must run before import and luanet are cleared, and io
		/// must be copied into qio before io is replaced.
		/// </summary>
		public QScript()
		{

			numFunctions = 0;
			stack = new QStack<Scope>(2);

			engine = new Lua();

			// _Q holds every function that AddCallback generates, and GetFunction reads them back
			// as _Q.<name>.
			engine.NewTable("_Q");

			engine.LoadCLRPackage();
			// The manifest module's file name without its extension serves as the assembly name
			// for import; it is taken from the assembly that defines matrix.
			string dllname = Path.GetFileNameWithoutExtension(typeof(matrix).Assembly.ManifestModule.ToString());

			engine.DoString(@"import ('" + dllname + @"', 'Cyvator.qdex.Core.Numerics');", "chunk");	
			// Once the numerics namespace is in place, the CLR loading functions are removed from scripts,
			// and the global lookup that import installed resolves plain names only, not full type names.
			engine.DoString("import = nil; CLRPackage = nil; luanet = nil; local mt = getmetatable(_G); local index = mt.__index; mt.__index = function(t, name) if type(name) == 'string' and not name:find('.', 1, true) then return index(t, name) end end;", "chunk");

			// Each registration makes NLua wrap a Lua function passed for that CLR delegate type
			// in the matching LuaDelegate subclass below, whose CallFunction converts the Lua
			// results.
			engine.RegisterLuaDelegateType(typeof(Func<int, int, float>), typeof(MatrixInitializerF));
			engine.RegisterLuaDelegateType(typeof(Func<int, int, double>), typeof(MatrixInitializer));
			engine.RegisterLuaDelegateType(typeof(Func<int, int, complex>), typeof(MatrixInitializerI));
			engine.RegisterLuaDelegateType(typeof(Func<int, float>), typeof(VectorInitializerF));
			engine.RegisterLuaDelegateType(typeof(Func<int, double>), typeof(VectorInitializer));
			engine.RegisterLuaDelegateType(typeof(Func<int, complex>), typeof(VectorInitializerI));
			engine.RegisterLuaDelegateType(typeof(Func<int, QColor>), typeof(VectorInitializerC));
			engine.RegisterLuaDelegateType(typeof(Func<double, double, int>), typeof(ComparatorDouble));
			engine.RegisterLuaDelegateType(typeof(Func<float, float, int>), typeof(ComparatorSingle));
			engine.RegisterLuaDelegateType(typeof(Func<complex, complex, int>), typeof(ComparatorComplex));

			engine.RegisterLuaDelegateType(typeof(Action<QRestResponse>), typeof(Action_QRestResponse));

			engine.RegisterLuaClassType(typeof(IQTabularData), typeof(QTabularData));

			// The method is bound without a target object, so notify(text) calls
			// ShowNotification(string) as a static method.
			engine.RegisterFunction("notify", typeof(QAlertService).GetMethod("ShowNotification", new[] { typeof(string) }));

			// qio holds Lua's io functions, the file functions of os and the path functions of the
			// platform's IQDirectory; the os functions below are routed to it.
			engine.DoString("qio = {}; for name, f in pairs(io) do qio[name] = f; end; qio.remove = os.remove; qio.rename = os.rename; qio.tmpname = os.tmpname;", "chunk");
			// The directory service comes from the container, and the qio functions below are all
			// bound to this one instance.
			IQDirectory directory = QContext.Container.Resolve<IQDirectory>();
			engine.RegisterFunction("qio.mkdir", directory, typeof(IQDirectory).GetMethod("CreateDirectory"));
			engine.RegisterFunction("qio.rmdir", directory, typeof(IQDirectory).GetMethod("Delete"));
			engine.RegisterFunction("qio.exists", directory, typeof(IQDirectory).GetMethod("Exists"));
			engine.RegisterFunction("qio.entries", directory, typeof(IQDirectory).GetMethod("EnumerateFileSystemEntries"));
			engine.RegisterFunction("qio.files", directory, typeof(IQDirectory).GetMethod("EnumerateFiles"));
			engine.RegisterFunction("qio.folders", directory, typeof(IQDirectory).GetMethod("EnumerateDirectories"));
			// Restrict operator for lua os package. Any OS-related functionalities are reserved for qdex apps.
			engine.DoString("io = qio;", "chunk");
			// In addition to that, qio also include extentsions to manipulate paths.
			engine.DoString(
				"function os.remove(filename) return qio.remove(filename); end;" +
				"function os.rename(oldname, newname) return qio.rename(oldname, newname); end;" +
				"function os.exit(...) error('Exiting the application from Lua is not permitted.'); end;" +
				"function os.execute(...) error('Executing other applications from Lua is not permitted.'); end;" +
				"function os.tmpname() return qio.tmpname(); end;" +
				"function os.mkdir(dirname) return qio.mkdir(dirname); end;" +
				"function os.rmdir(...) return qio.rmdir(...); end;" +
				"function os.exists(...) return qio.exists(...); end;" +
				"function os.entries(...) return qio.entries(...); end;" +
				"function os.files(...) return qio.files(...); end;" +
				"function os.folders(...) return qio.folders(...); end;"
			, "chunk");


			// Each RegisterEnumType call below adds a subtable enum.<Name> that maps member names
			// to their values.
			engine.NewTable("enum");

			RegisterEnumType(typeof(QAxisScaling));
			RegisterEnumType(typeof(QAxisType));
			RegisterEnumType(typeof(QControlState));
			RegisterEnumType(typeof(QDeviceOrientation));
			RegisterEnumType(typeof(QDeviceRotation));
			RegisterEnumType(typeof(QDrawMode));
			RegisterEnumType(typeof(QEdgeType));
			RegisterEnumType(typeof(QGestureMode));
			// The name is given explicitly because the default drops the first character, which
			// would publish this enum as rientation.
			RegisterEnumType(typeof(QLayout.Orientation), "Orientation");
			RegisterEnumType(typeof(QHorizontalAlignment));
			RegisterEnumType(typeof(QHttpAuthentication));
			RegisterEnumType(typeof(QLegendPosition));
			RegisterEnumType(typeof(QSearchOption));
			RegisterEnumType(typeof(QTextAlignment));
			RegisterEnumType(typeof(QTextureCoordinateWrapMode));
			RegisterEnumType(typeof(QVerticalAlignment));
			RegisterEnumType(typeof(QVisibility));
			RegisterEnumType(typeof(QWaveformType));

			// Full names are given here because the default would also cut the first letter off
			// FourierOptions and Symmetricity.
			RegisterEnumType(typeof(MathNet.Numerics.IntegralTransforms.FourierOptions), "FourierOptions");
			RegisterEnumType(typeof(MathNet.Numerics.LinearAlgebra.Symmetricity), "Symmetricity");
			// After the members are copied, Maple is pointed at the Default value and the Default
			// key is set to null, so enum.FourierOptions.Default reads as nil in Lua.
			LuaTable fftTable = engine.GetTable("enum.FourierOptions");
			fftTable["Matlab"] = MathNet.Numerics.IntegralTransforms.FourierOptions.Matlab;
			fftTable["Maple"] = MathNet.Numerics.IntegralTransforms.FourierOptions.Default;
			fftTable["Default"] = null;

			// This stays empty until a root scope is popped, so GetContext returns null for any
			// error raised before then.
			sourceMap = new List<QScriptLineMap>();
			// The pattern is anchored to the whole string: a letter (any script) or underscore,
			// then letters, digits or underscores, so "_x1" passes while "1x" and "a.b" fail.
			variableNamePattern = new Regex(@"\A(\p{L}|_)(\p{L}|\d|_)*\z", RegexOptions.Compiled);
		}

		/// <summary>
		/// Frees the Lua state when the object is collected; clearing the field keeps a second pass
		/// from disposing it again.
		/// </summary>
		~QScript()
		{
			if (engine != null) {
				engine.Dispose();
				engine = null;
			}
		}


		/// <summary>
		/// Stores each enum member in the Lua table at path as name = boxed value.
		/// </summary>
		private void RegisterEnumMembers(Type enumeration, string path)
		{
			LuaTable table = engine.GetTable(path);

			foreach (Object value in enumeration.GetEnumValues()) {
				string label = enumeration.GetEnumName(value);
				table[label] = value;
			}
		}

		private void RegisterEnumType(Type enumeration, string enumerationName)
		{
			string path = "enum." + enumerationName;
			engine.NewTable(path);
			RegisterEnumMembers(enumeration, path);
		}

		private void RegisterEnumType(Type enumeration)
		{
			// The first character of the type name is dropped, so QAxisScaling is published as
			// enum.AxisScaling.
			RegisterEnumType(enumeration, enumeration.Name.Substring(1));
		}

		#region Helpers

		private QSourceContext GetContext(long lineNumber)
		{
			QScriptLineMap map = null;
			foreach (QScriptLineMap lineMap in sourceMap) {
				// The scan relies on the mappings being in ascending line order, so it can stop at
				// the first mapping past the line.
				if (lineMap.LineNumber > lineNumber) {
					break;
				}
				map = lineMap;
			}

			if (map == null) {
				return null;
			}

			QSourceContext context = new QSourceContext(map.Context);
			context.LineNumber += lineNumber - map.LineNumber;
			// Only a line that starts a mapping keeps the recorded column; later lines of the same
			// fragment get column 0.
			if (map.LineNumber != lineNumber) {
				context.Column = 0;
			}
			return context;
		}

		internal QScriptException GetScriptException(LuaException e, QSourceContext context)
		{
			string message = e.Message;
			Match match = Regex.Match(e.Message, @"\[string ""script""\]:(\d+):\s*((?:.|\n)*)\s*");
			if (match.Success) {
				long lineNumber = long.Parse(match.Groups[1].Value);
				context = GetContext(lineNumber);
				message = match.Groups[2].Value;
				if (message.Length > 0) {
					message = char.ToUpper(message[0]) + message.Substring(1);
				}
			}
			else {
				// Here only Source carries the location, so the whole message is kept and only its
				// first letter is raised.
				match = Regex.Match(e.Source, @"\[string ""script""\]:(\d+)");
				if (match.Success) {
					long lineNumber = long.Parse(match.Groups[1].Value);
					context = GetContext(lineNumber);
					if (message.Length > 0) {
						message = char.ToUpper(message[0]) + message.Substring(1);
					}
				}
			}

			LuaScriptException ls = e as LuaScriptException;
			// When the error came from .NET code called by Lua, the inner exception's message
			// replaces the Lua text, while the context found above is kept.
			if (ls != null && ls.IsNetException) {
				message = ls.InnerException.Message;
			}

			return new QScriptException(context, message, e);
		}

		/// <summary>
		/// Makes the GUID a valid Lua global name: hyphens become underscores, and the prefix
		/// letter is added because GUID text may start with a digit, which Lua identifiers cannot.
		/// </summary>
		private string GetIdentifierAsName(Guid variableId)
		{
			return "G" + variableId.ToString().ToUpper().Replace('-', '_');
		}

		/// <summary>
		/// Returns null when _Q has no function of that name, for example before the root scope
		/// that defines it has been popped and run.
		/// </summary>
		internal LuaFunction GetFunction(string name)
		{
			lock (this) {
				return engine["_Q." + name] as LuaFunction;
			}
		}

		#endregion

		#region Handlers

		#region Script Overrides

		/// <summary>
		/// The value is stored as a global under its GUID name, and the scope receives `local name
		/// = G…;` so code in that block sees it under the given name. A name already used in the
		/// same scope, or a GUID whose global is already set, throws. The same name may be reused
		/// in a nested scope, where the inner local shadows the outer one.
		/// </summary>
		private void AddScopedVariable(QSourceContext context, Guid variableId, string variableName, object value)
		{
			Scope scope = stack.Peek();
			if (scope.Variables.Contains(variableName)) {
				throw new QScriptException(context, string.Format(CultureInfo.CurrentCulture, CoreResources.VariableAlreadyExists, variableName));
			}

			string identifier = GetIdentifierAsName(variableId);
			try {
				lock (this) {
					if (engine[identifier] != null) {
						throw new QScriptException(context, string.Format(CultureInfo.CurrentCulture, CoreResources.IdentifierAlreadyExists, identifier));
					}
					engine[identifier] = value;
				}
			}
			catch (LuaException e) {
				throw GetScriptException(e, context);
			}

			scope.Variables.Add(variableName);
			scope.Declarations.Append(' ', stack.Count * spacesPerTab);
			scope.Declarations.Append("local ").Append(variableName).Append(" = ").Append(identifier).Append(";");
			scope.Declarations.AppendLine();
			// Declaration lines are counted apart from body lines because they are placed ahead of
			// the body on pop, which shifts every body mapping by this count.
			++scope.NumberOfDeclarationLines;
		}

		public void AddVariable(QSourceContext context, Guid variableId, string variableName, object value)
		{
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			if (string.IsNullOrWhiteSpace(variableName)) {
				throw new ArgumentException(CoreResources.VariableNameCannotBeEmpty);
			}
			if (!variableNamePattern.IsMatch(variableName)) {
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, CoreResources.InvalidIdentifier, variableName));
			}
			if (value == null) {
				throw new ArgumentNullException(nameof(value));
			}
			if (!stack.Any()) {
				throw new QScriptException(context, CoreResources.NoScopeForVariable);
			}
			AddScopedVariable(context, variableId, variableName, value);
		}

		/// <summary>
		/// Opens a do block in the current top scope for a child about to be pushed; PopScope later
		/// closes it with end; or takes it back with RemoveDoStatement.
		/// </summary>
		private void AddDoStatement()
		{
			Scope scope = stack.Peek();
			scope.Script.Append(' ', stack.Count * spacesPerTab);
			scope.Script.Append("do;");
			scope.Script.AppendLine();
			++scope.NumberOfScriptLines;
		}

		private void RemoveDoStatement(Scope current)
		{
			// The length is that of the do line, computed from the stack depth, which after the
			// child's pop equals the depth when the line was written. For example, depth 2 gives 8
			// spaces + "do;" + a 2-character CRLF = 13 characters.
			int length = stack.Count * spacesPerTab + 3 + Environment.NewLine.Length;
			current.Script.Remove(current.Script.Length - length, length);
			--current.NumberOfScriptLines;
		}

		/// <summary>
		/// A root scope has no enclosing block for a local, so its value becomes both a GUID global
		/// and a plain global under its name. A nested scope's value is declared as a local in the
		/// parent, which then opens the do block the new scope will fill.
		/// </summary>
		public void PushScope(QSourceContext context, Guid variableId, string variableName, IQScriptScope value)
		{
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			if (string.IsNullOrWhiteSpace(variableName)) {
				throw new ArgumentException(CoreResources.VariableNameCannotBeEmpty);
			}
			if (!variableNamePattern.IsMatch(variableName)) {
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, CoreResources.InvalidIdentifier, variableName));
			}
			if (value == null) {
				throw new ArgumentNullException(nameof(value));
			}

			if (!stack.Any()) {
				string identifier = GetIdentifierAsName(variableId);
				try {
					lock (this) {
						engine[identifier] = value;
						engine[variableName] = value;
					}
				}
				catch (LuaException e) {
					throw GetScriptException(e, context);
				}
			}
			else {
				AddScopedVariable(context, variableId, variableName, value);
				AddDoStatement();
			}

			stack.Push(new Scope(variableId, variableName));
		}

		/// <summary>
		/// For an anonymous scope, the root only starts empty buffers, while a nested one opens a
		/// do block in its parent like the named overload.
		/// </summary>
		public void PushScope(QSourceContext context)
		{
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			if (stack.Count > 0) {
				AddDoStatement();
			}
			stack.Push(new Scope(Guid.Empty, string.Empty));
		}

		/// <summary>
		/// Nothing reaches Lua until the last scope is popped. An error at that point is reported
		/// against the line the error names, or against this context when the error text carries no
		/// line.
		/// </summary>
		public void PopScope(QSourceContext context)
		{
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			if (!stack.Any()) {
				throw new QScriptException(context, CoreResources.NoScopeToPop);
			}

			Scope scope = stack.Pop();
			if (!stack.Any()) {
				StringBuilder builder = new StringBuilder(scope.Declarations.Length + scope.Script.Length + 9);
				builder.Append("do;");
				builder.AppendLine();
				// The leading do; line is counted as a declaration line so the shift below also
				// covers it.
				++scope.NumberOfDeclarationLines;
				builder.Append(scope.Declarations);
				builder.Append(scope.Script);
				builder.Append("end;");
				builder.AppendLine();
				foreach (QScriptLineMap lineMap in scope.SourceMap) {
					lineMap.LineNumber += scope.NumberOfDeclarationLines + 1;
				}
				// This map replaces the previous one, so errors, including those from later
				// callback calls, are traced against the most recently run root script.
				sourceMap = scope.SourceMap;
				var code = builder.ToString();
				try {
					lock (this) {
						engine.DoString(code, "script");
					}
				}
				catch (LuaException e) {
					throw GetScriptException(e, context);
				}
			}
			else {
				Scope parent = stack.Peek();
				// A child with an empty body leaves no trace: the parent's do line is taken back
				// and the child's own declarations are dropped.
				if (scope.Script.Length == 0) {
					RemoveDoStatement(parent);
					return;
				}

				// The child's declarations come first so its locals precede its body inside the do
				// block.
				parent.Script.Append(scope.Declarations);
				parent.Script.Append(scope.Script);
				foreach (QScriptLineMap lineMap in scope.SourceMap) {
					lineMap.LineNumber += scope.NumberOfDeclarationLines + parent.NumberOfScriptLines;
				}
				parent.SourceMap.AddRange(scope.SourceMap);
				parent.NumberOfScriptLines += scope.NumberOfDeclarationLines + scope.NumberOfScriptLines;
				// The end; line takes the parent's depth, so it lines up with the do; written
				// before the child was pushed.
				parent.Script.Append(' ', stack.Count * spacesPerTab);
				parent.Script.Append("end;");
				parent.Script.AppendLine();
				++parent.NumberOfScriptLines;
			}
		}

		/// <summary>
		/// Wraps code in a function stored as _Q._F&lt;n&gt;, where n comes from a counter that is
		/// never reset, so names are unique within this engine. The function exists only once the
		/// root scope is popped and run, and the returned callback resolves it by name on its first
		/// call. The mapping is added after the header is counted, so it points at the first line
		/// of code.
		/// </summary>
		public IQScriptCallback AddCallback(QSourceContext context, string code, params string[] arguments)
		{
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			if (code == null) {
				throw new ArgumentNullException(nameof(code));
			}
			if (!stack.Any()) {
				throw new QScriptException(context, CoreResources.NoScopeForCallback);
			}

			Scope scope = stack.Peek();
			string name = "_F" + ++numFunctions;
			scope.Script.Append(' ', stack.Count * spacesPerTab);
			scope.Script.Append("function _Q.");
			scope.Script.Append(name);
			scope.Script.Append("(");
			string separator = string.Empty;
			foreach (string argument in arguments) {
				scope.Script.Append(separator);
				scope.Script.Append(argument);
				separator = ",";
			}
			scope.Script.Append(")");
			scope.Script.AppendLine();
			++scope.NumberOfScriptLines;
			scope.SourceMap.Add(new QScriptLineMap(scope.NumberOfScriptLines, context));
			scope.Script.Append(code);
			// A semicolon is appended unless code already ends in one or in whitespace; empty or
			// blank code gets none.
			if (!string.IsNullOrWhiteSpace(code)) {
				char lastChar = code.Last();
				if (!char.IsWhiteSpace(lastChar) && lastChar != ';') {
					scope.Script.Append(";");
				}
			}
			// Each newline inside code adds a line, and the line holding the code itself is
			// counted when the break after it is added.
			scope.NumberOfScriptLines += code.Count(c => c == '\n');
			scope.Script.AppendLine().Append(' ', stack.Count * spacesPerTab);
			++scope.NumberOfScriptLines;
			scope.Script.Append("end;");
			scope.Script.AppendLine();
			++scope.NumberOfScriptLines;
			return new QScriptCallback(this, context, name);
		}

		public IQScriptCallback AddCallback(IList<QScriptLineMap> lineMaps, string code, params string[] arguments)
		{
			if (lineMaps == null) {
				throw new ArgumentNullException(nameof(lineMaps));
			}
			if (code == null) {
				throw new ArgumentNullException(nameof(code));
			}
			if (!stack.Any()) {
				throw new QScriptException(lineMaps[0].Context, CoreResources.NoScopeForCallback);
			}

			Scope scope = stack.Peek();
			string name = "_F" + ++numFunctions;
			scope.Script.Append(' ', stack.Count * spacesPerTab);
			scope.Script.Append("function _Q.");
			scope.Script.Append(name);
			scope.Script.Append("(");
			string separator = string.Empty;
			foreach (string argument in arguments) {
				scope.Script.Append(separator);
				scope.Script.Append(argument);
				separator = ",";
			}
			scope.Script.Append(")");
			scope.Script.AppendLine();
			++scope.NumberOfScriptLines;
			long offset = scope.NumberOfScriptLines - 1;
			for (int i = 0; i < lineMaps.Count; i++) {
				QScriptLineMap lineMap = lineMaps[i];
				lineMap.LineNumber += offset;
			}
			scope.SourceMap.AddRange(lineMaps);
			scope.Script.Append(code);
			if (!string.IsNullOrWhiteSpace(code)) {
				char lastChar = code.Last();
				if (!char.IsWhiteSpace(lastChar) && lastChar != ';') {
					scope.Script.Append(";");
				}
			}
			scope.NumberOfScriptLines += code.Count(c => c == '\n');
			scope.Script.AppendLine().Append(' ', stack.Count * spacesPerTab);
			++scope.NumberOfScriptLines;
			scope.Script.Append("end;");
			scope.Script.AppendLine();
			++scope.NumberOfScriptLines;
			return new QScriptCallback(this, lineMaps[0].Context, name);
		}

		/// <summary>
		/// Appends code to the top scope's body without indentation, always followed by a
		/// semicolon, and maps the body line where the code starts to context.
		/// </summary>
		public void AddScript(QSourceContext context, string code)
		{
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			if (code == null) {
				throw new ArgumentNullException(nameof(code));
			}
			if (!stack.Any()) {
				throw new QScriptException(context, CoreResources.NoScopeForScript);
			}

			Scope parent = stack.Peek();
			parent.SourceMap.Add(new QScriptLineMap(parent.NumberOfScriptLines, context));
			parent.Script.Append(code).Append(";");
			parent.NumberOfScriptLines += code.Count(c => c == '\n');
			parent.Script.AppendLine();
			++parent.NumberOfScriptLines;
		}

		public void AddScript(IList<QScriptLineMap> lineMaps, string code)
		{
			if (lineMaps == null) {
				throw new ArgumentNullException(nameof(lineMaps));
			}
			if (code == null) {
				throw new ArgumentNullException(nameof(code));
			}
			if (!stack.Any()) {
				throw new QScriptException(lineMaps[0].Context, CoreResources.NoScopeForScript);
			}

			Scope parent = stack.Peek();
			long offset = parent.NumberOfScriptLines - 1;
			for (int i = 0; i < lineMaps.Count; i++) {
				QScriptLineMap lineMap = lineMaps[i];
				lineMap.LineNumber += offset;
			}
			parent.SourceMap.AddRange(lineMaps);
			parent.Script.Append(code).Append(";");
			parent.NumberOfScriptLines += code.Count(c => c == '\n');
			parent.Script.AppendLine();
			++parent.NumberOfScriptLines;
		}

		private class MatrixInitializerF : LuaDelegate
		{
			public float CallFunction(int row, int column)
			{
				// Lua numbers arrive as double, or as long for integers, so they are converted to
				// double before narrowing; a non-numeric return makes the conversion throw.
				return (float)Convert.ToDouble(Function.Call(row, column)[0]);
			}
		}

		private class MatrixInitializer : LuaDelegate
		{
			public double CallFunction(int row, int column)
			{
				return Convert.ToDouble(Function.Call(row, column)[0]);
			}
		}

		private class MatrixInitializerI : LuaDelegate
		{
			public complex CallFunction(int row, int column)
			{
				return new complex(matrixc.convertToComplex(Function.Call(row, column)[0]));
			}
		}


		private class VectorInitializerF : LuaDelegate
		{
			public float CallFunction(int length)
			{
				return (float)Convert.ToDouble(Function.Call(length)[0]);
			}
		}

		private class VectorInitializer : LuaDelegate
		{
			public double CallFunction(int length)
			{
				return Convert.ToDouble(Function.Call(length)[0]);
			}
		}

		private class VectorInitializerI : LuaDelegate
		{
			public complex CallFunction(int length)
			{
				return new complex(matrixc.convertToComplex(Function.Call(length)[0]));
			}
		}
		/// <summary>
		/// The Lua result must already be a QColor; any other type makes the cast throw.
		/// </summary>
		private class VectorInitializerC : LuaDelegate
		{
			public QColor CallFunction(int length)
			{
				return (QColor)Function.Call(length)[0];
			}
		}

		/// <summary>
		/// The result is converted and then truncated toward zero, so a comparator returning 0.5
		/// counts as equal (0) and -1.7 as -1.
		/// </summary>
		private class ComparatorDouble : LuaDelegate
		{
			public int CallFunction(double lhs, double rhs)
			{
				return (int)Convert.ToDouble(Function.Call(lhs, rhs)[0]);
			}
		}

		private class ComparatorSingle : LuaDelegate
		{
			public int CallFunction(float lhs, float rhs)
			{
				return (int)Convert.ToDouble(Function.Call(lhs, rhs)[0]);
			}
		}

		private class ComparatorComplex : LuaDelegate
		{
			public int CallFunction(complex lhs, complex rhs)
			{
				return (int)Convert.ToDouble(Function.Call(lhs, rhs)[0]);
			}
		}

		/// <summary>
		/// Any values the Lua function returns are ignored.
		/// </summary>
		private class Action_QRestResponse : LuaDelegate
		{
			public void CallFunction(QRestResponse response)
			{
				Function.Call(response);
			}
		}

		#endregion
		#endregion

		/// <summary>
		/// Collects the text and line bookkeeping for one open scope until PopScope merges it into
		/// its parent or runs it.
		/// </summary>
		private class Scope
		{
			public Scope(Guid id, string name)
			{
				Variables = new HashSet<string>();
				Declarations = new StringBuilder();
				NumberOfDeclarationLines = 0;
				Script = new StringBuilder();
				NumberOfScriptLines = 0;
				SourceMap = new List<QScriptLineMap>();
				Name = name;
				Id = id;
			}

			public readonly HashSet<string> Variables;
			/// <summary>
			/// Holds the local lines for this scope's variables, kept apart from Script so they can
			/// be placed ahead of the body on pop.
			/// </summary>
			public StringBuilder Declarations;
			public StringBuilder Script;
			public readonly string Name;
			public readonly Guid Id;
			/// <summary>
			/// Maps zero-based body line indices of this scope to source contexts; they are shifted
			/// into the parent's numbering, or into Lua's, when the scope is popped.
			/// </summary>
			public readonly List<QScriptLineMap> SourceMap;
			public long NumberOfDeclarationLines;
			public long NumberOfScriptLines;
		}

		private const int spacesPerTab = 4;

		private Lua engine;
		/// <summary>
		/// Holds the open scopes; the bottom one is the root, and popping it runs the assembled
		/// code.
		/// </summary>
		private readonly QStack<Scope> stack;
		private long numFunctions;

		/// <summary>
		/// Holds the mappings of the last root script that was run; GetContext reads them.
		/// </summary>
		private List<QScriptLineMap> sourceMap;

		private readonly Regex variableNamePattern;
	}

	public class QScriptFactory: IQScriptFactory
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="QScriptFactory"/> class.
		/// </summary>
		[InjectionConstructor]
		public QScriptFactory()
		{
		}


		#region IQScriptFactory Members

		/// <summary>
		/// Each call builds a separate Lua engine with its own globals, scopes and callback table.
		/// </summary>
		public IQScript CreateScript()
		{
			return new QScript();
		}

		#endregion
	}	
}
