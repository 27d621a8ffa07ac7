using log4net;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Run;
using Lumos.GUI.UICustomization;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Scene.Fanning.Parameter;
using org.symefen.lumos.Kernel.Time;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace Lumos.GUI.Facade.Scene.Fanning
{
	/// <summary>
	/// Thread safe singleton for <see cref="FannedValueContainer"/>
	/// </summary>
	public sealed class FannedValueManager : AbstractManagerAndService, IGuiProjectManager
	{
		#region Singleton

		/// <summary>
		/// Created eagerly by the static initializer, so getInstance never races on construction;
		/// the caches it holds are plain lists with no locking.
		/// </summary>
		private static readonly FannedValueManager instance = new FannedValueManager();

		/// <summary>
		/// Returns the Thread safe singelton instance of <see cref="FannedValueManager"/>
		/// </summary>
		/// <returns>The singelton instance of <see cref="FannedValueManager"/></returns>
		public static FannedValueManager getInstance()
		{
			return FannedValueManager.instance;
		}

		#endregion Singleton

		#region private fields
		/// <summary>
		/// Filled on connectionEstablished and emptied on connectionClosing; while disconnected it
		/// is empty, so every conversion through the public overload fails.
		/// </summary>
		private readonly List<Type> _validContainersCache = new List<Type>();
		/// <summary>
		/// Operator strings reported by the server. An empty string among them allows a bare value
		/// with no operator.
		/// </summary>
		private readonly List<string> _validOperatorsCache = new List<string>();
		#endregion

		#region Constructor
		private FannedValueManager()
		{
		}
		#endregion

		private static readonly TimeConverter TC = new TimeConverter();

		#region public methods
		/// <summary>
		/// Tries to convert <paramref name="input"/> into the best fitting container.
		/// </summary>
		/// <param name="input">The Fanning Value Input.</param>
		/// <param name="uitype">Value Type of the GUI UI</param>
		/// <param name="expectedType">Type of the value (e.g. typeof(int), typeof(double), ...). May be context relative!</param>
		/// <param name="container">The container on successful conversion, null otherwise</param>
		/// <returns>True on success</returns>
		public bool tryConvertFannedValue(string input, EUiValueType uitype, Type expectedType, out IFannedValueContainer container)
		{
			// Uses the cached containers and operators, not a fresh server lookup, so results
			// follow the last connectionEstablished.
			return tryConvertFannedValue(input, uitype, expectedType, ValidContainers, ValidOperators, out container);
		}

		private bool tryConvertFannedValue(string input, EUiValueType uitype, Type expectedType, IEnumerable<Type> possibleContainers, IEnumerable<String> validOperators, out IFannedValueContainer container)
		{
			// Set first so every false return, including the early ones, leaves the out value
			// null.
			container = null;
			if (string.IsNullOrWhiteSpace(input))
				return false;

			var stopwatch = Stopwatch.StartNew();

			var usedOp = "";
			// Can throw ArgumentException when no operator matches and the empty operator was not
			// reported; that exception is turned into false here.
			string[] parts;
			try
			{
				parts = getFannedParts(input, validOperators, out usedOp);
			}
			catch (ArgumentException)
			{
				return false;
			}

			stopwatch.Stop();
			log.Debug("getFannedParts took {0} us", stopwatch.ElapsedMicroSeconds());

			if (parts.Empty())
				return false;

			// extract simple Times from the input.
			if (uitype == EUiValueType.Time)
			{
				// Time parts are replaced by their parsed long values as strings, so containers
				// only ever see plain numbers. One unparsable part rejects the whole input.
				string[] times = new string[parts.Length];

				for (int i = 0; i < parts.Length; i++)
				{
					long t;
					if (!TC.TryParseString(parts[i], out t))
						return false;

					times[i] = t.ToString();
				}

				parts = times;
			}

			stopwatch.Restart();
			var context = new FannedValueCreationContext(usedOp, parts, uitype);
			context.FormatProvider = UIManager.getInstance().GetProvider(uitype);
			stopwatch.Stop();
			log.Debug("Preparing Context took {0} us", stopwatch.ElapsedMicroSeconds());

			// Filter Valid Container Types by Type
			IEnumerable<Type> containers = possibleContainers;
			// A null expectedType skips filtering and tries every container in cache order.
			if (expectedType != null)
			{
				// When a container type is expected, match on the container class itself;
				// otherwise match on the value types each container declares it supports.
				if (expectedType.inherritsType<IFannedValueContainer>())
					containers = possibleContainers.Where(c => c.inherritsType(expectedType));
				else // Check all Supported Types of all containers
					containers = possibleContainers.Where(c => ExtractSupportedTypes(c).Any(g => g.inherritsType(expectedType)));
			}

			stopwatch.Restart();
			Stopwatch cw = new Stopwatch();

			// The first container that builds and validates wins, so the order of the server's
			// list decides which container is chosen when several fit.
			foreach (var cType in containers)
			{
				cw.Restart();
				try
				{
					// Each container takes the shared context in its constructor; a type without
					// such a constructor throws here and is skipped by the empty catch.
					var c = (IFannedValueContainer)Activator.CreateInstance(cType, context);

					if (c.isValid)
					{
						// First of all check if this container has a Parameter assigned
						// It has to match the UIType!
						if (c.HasParameter)
						{
							// Validate the parameter
							if (!ParameterManager.getInstance().ValidateFannedValue(c, uitype))
								continue;
						}

						// Reached only when the container is valid and, if it has a parameter,
						// that parameter passed validation for this uitype.
						container = c;
						stopwatch.Stop();
						log.Debug("Finding right Type took {0} us", stopwatch.ElapsedMicroSeconds());
						return true;
					}
				}
				catch // exceptions during validation are ok
				{
				}

				// Skipped for the container that is returned and for those rejected by parameter
				// validation, because continue and return bypass it.
				cw.Stop();
				log.Debug("Checking Type {0} took {1} us", cType, cw.ElapsedMicroSeconds());
			}

			stopwatch.Stop();
			log.Debug("Finding nothing took {0} us", stopwatch.ElapsedMicroSeconds());

			return false;
		}

		/// <summary>
		/// Tries to convert <paramref name="input"/> into the best fitting container.
		/// </summary>
		/// <param name="input">The Fanning Value Input.</param>
		/// <param name="uitype">Value Type of the GUI UI</param>
		/// <param name="expectedType">Type of the value (e.g. typeof(int), typeof(double), ...). May be context relative!</param>
		/// <returns>The container on successful conversion</returns>
		/// <exception cref="ArgumentException">Throws an <see cref="ArgumentException"/> if <paramref name="input"/> is in valid</exception>
		public IFannedValueContainer convertFannedValue(string input, EUiValueType uitype, Type expectedType)
		{
			IFannedValueContainer container;
			if (tryConvertFannedValue(input, uitype, expectedType, out container))
				return container;

			throw new ArgumentException("input is no valid Fanning value", "input");
		}
		#endregion public methods

		#region public members

		public ReadOnlyCollection<Type> ValidContainers { get { return _validContainersCache.AsReadOnly(); } }

		/// <summary>
		/// Looked up on the server every time it is read and never cached; an empty list is
		/// returned when not connected.
		/// </summary>
		public ReadOnlyCollection<Type> ValidContainerTypes
		{
			get
			{
				ReadOnlyCollection<Type> containerTypes;
				if (ConnectionManager.getInstance().Connected)
				{
					try
					{
						ISessionFacade guiSession = ConnectionManager.getInstance().GuiSession;
						var command = guiSession.getLookupCommand("/FannedValueManager/ContainerTypes");
						containerTypes = (ReadOnlyCollection<Type>)command.execute();
					}
					catch (NotConnectedException)
					{
						containerTypes = new List<Type>().AsReadOnly();
					}
				}
				else
				{
					containerTypes = new List<Type>().AsReadOnly();
				}
				return containerTypes;
			}
		}

		public ReadOnlyCollection<string> ValidOperators { get { return _validOperatorsCache.AsReadOnly(); } }

		#endregion public members

		#region private methods

		/// <summary>
		/// Returns an Array containing the parts separated by the operator.
		/// The results of the math expressions are stored in the same indicies as the input parts.
		/// </summary>
		/// <param name="input">The Input that has to be parsed to the Fanning parts.</param>
		/// <param name="validOperators">The Operators that applies to the Fanning grammar.</param>
		/// <param name="usedOp">The Operator found in the expression.</param>
		/// <returns>Array with all parts the input is split into.</returns>
		private string[] getFannedParts(string input, IEnumerable<string> validOperators, out string usedOp)
		{
			var containsEmptyString = false;
			// Longest operators are tried first so that an operator containing a shorter one is
			// not split by the shorter one. Example: with "->" and "-", input "1->5" matches "->"
			// and gives {"1","5"}.
			foreach (var op in validOperators.OrderByDescending(c => c.Length))
			{
				// fanned values may be just a number
				if (String.IsNullOrEmpty(op))
				{
					containsEmptyString = true;
					continue;
				}

				if (input.Contains(op))
				{
					usedOp = op;
					// Empty pieces are dropped, so "1,,3" with "," gives {"1","3"} and "," alone
					// gives an empty array, which the caller rejects.
					var parts = input.Split(new string[] { op }, StringSplitOptions.RemoveEmptyEntries);

					for (int i = 0; i < parts.Length; i++)
						parts[i] = parts[i].Trim();

					return parts;
				}
			}
			// Checked only after every non-empty operator has failed to match, so a bare value
			// never hides a real operator.
			if (containsEmptyString)
			{
				usedOp = String.Empty;
				// no operator found. return parts as it is
				return new string[] { input.Trim() };
			}

			throw new ArgumentException("input is no valid Fanning value", "input");
		}

		#endregion private methods

		#region IManager implementation

		void IManager.initialize()
		{
			this.initializeManager();
		}

		void IManager.shutdown()
		{
			this.shutdownManager();
		}

		ReadOnlyCollection<Type> IManager.ManagerDependencies
		{
			get
			{
				return new List<Type>().AsReadOnly();
			}
		}

		bool IManager.IsInitialized
		{
			get { return base.IsInitialized; }
		}
		#endregion

		#region ILumosGUIIOService
		/// <summary>
		/// Both caches are cleared before the queries, so a failed query leaves that cache empty
		/// rather than stale.
		/// </summary>
		public void connectionEstablished(LumosGUIIOContext context)
		{
			_validContainersCache.Clear();
			_validOperatorsCache.Clear();
			try
			{
				// query valid Containers
				ISessionFacade guiSession = ConnectionManager.getInstance().GuiSession;
				org.symefen.lumos.Kernel.Command.ICommand command = guiSession.getLookupCommand("/FannedValueManager/Containers");
				ReadOnlyCollection<Type> containers = (ReadOnlyCollection<Type>)command.execute();
				_validContainersCache.AddRange(containers);
			}
			catch (NotConnectedException)
			{
				// this isn't supposed to happen, but well it happens.
			}

			// A separate try, so a failure loading containers does not stop operators from
			// loading.
			try
			{
				// query valid Operators
				ISessionFacade guiSession = ConnectionManager.getInstance().GuiSession;
				org.symefen.lumos.Kernel.Command.ICommand command = guiSession.getLookupCommand("/FannedValueManager/Operators");
				ReadOnlyCollection<string> operators = (ReadOnlyCollection<string>)command.execute();
				_validOperatorsCache.AddRange(operators);
			}
			catch (NotConnectedException)
			{
				// this isn't supposed to happen, but well it happens.
			}
		}

		public void connectionClosing(LumosGUIIOContext context)
		{
			_validContainersCache.Clear();
			_validOperatorsCache.Clear();
		}

		#endregion

		#region IGuiService Members

		bool IGuiProjectManager.Dirty
		{
			get { return false; }
		}

		void IGuiProjectManager.loadProject(LumosGUIIOContext context) { }

		void IGuiProjectManager.closeProject(LumosGUIIOContext context) { }

		void IGuiProjectManager.saveProject(LumosGUIIOContext context) { }

		#endregion

		/// <summary>
		/// Extracts all supported Types from the <see cref="FannedValueContainer"/>.
		/// </summary>
		/// <param name="containerType">Type of the container</param>
		/// <returns>The Types the container supports.</returns>
		private static IEnumerable<Type> ExtractSupportedTypes(Type containerType)
		{
			// Gathers the types named by SupportsTypeAttribute, then adds the generic argument of
			// the first AbstractFannedValueContainer<T> base found.
			var types = containerType.getAttributes<SupportsTypeAttribute>().Select(c => c.SupportedType).ToHashSet();
			var inheritances = containerType.getInheritances(false);
			foreach (var inheritance in inheritances)
			{
				if (inheritance.IsGenericType && inheritance.GetGenericTypeDefinition() == typeof(AbstractFannedValueContainer<>))
				{
					types.Add(inheritance.GetGenericArguments().Single());
					// Only the first matching generic base counts.
					break;
				}
			}

			return types;
		}
	}
}
