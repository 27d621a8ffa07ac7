/*
 * Adapts a stored attachable parameter bag to the IConfigurable editing interface. When the GUI is
 * connected, the constructor asks the kernel for the prototype matching the metadata's saved ID
 * and caches its parameter definitions. ConfigParameters describes each bag entry, taking type and
 * enum values from a matching definition when one exists. Reads and writes go straight to the bag,
 * while testConfigParameter checks values against the definitions' bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lumos.GUI.Connection;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;

namespace Lumos.GUI.Windows.Attachable
{
	public class AttachableParameterBagConverter:IConfigurable
	{
		private readonly org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachablePresetMetadata _m;
		private readonly org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachableParameterBag _bag;
		private readonly IGUIPropertyAttachable _prototype;
		/// <summary>
		/// Stays empty when disconnected or when the prototype lookup yields nothing; then types
		/// come from the stored values and testConfigParameter accepts every value.
		/// </summary>
		private readonly List<AttachableParameter> _paras = new List<AttachableParameter>();
		public AttachableParameterBagConverter(org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachablePresetMetadata m,org.symefen.lumos.Kernel.PropertyValue.Attachable.AttachableParameterBag bag)
		{
			_m = m;
			_bag = bag;
			if (ConnectionManager.getInstance().Connected)
			{
				var cmd = ConnectionManager.getInstance().GuiSession
					.getCommandInstance("Kernel", "getAttachablePrototype");
				_prototype = cmd.execute(_m.SavedID) as IGUIPropertyAttachable;
				if (_prototype != null)
					_paras.AddRange(_prototype.Parameters);
			}
		}


		public string ConfigName
		{
			get { return _m.DisplayName; }
		}

		public IEnumerable<GenericParameter> ConfigParameters
		{
			get
			{

				var ret = new List<GenericParameter>();
				_bag.Parameters.ForEach(p =>
				{
					var pp = _paras.FirstOrDefault(c => c.Name == p);
					// Template type wins over the stored value's type; a null stored
					// value falls back to object.
					ret.Add(new GenericParameter(p, pp != null ? pp.ParameterType : _bag.GetParameter(p)?.GetType() ?? typeof(object),
						EGenericParameterOptions.UserEditable | EGenericParameterOptions.ReadOnlyInEditMode, pp != null ? pp.EnumValues : null));
				});
				return ret;
			}
		} 

		public object getConfigParameter(GenericParameter para)
		{
			return _bag.GetParameter(para.Name);
		}

		public void setConfigParameter(GenericParameter para, object value)
		{
			_bag.SetParameter(para.Name,value);
		}

		public bool testConfigParameter(GenericParameter para, object value)
		{
			var f = _paras.FirstOrDefault(cc => cc.Name == para.Name);
			if (f == null)
				return true;
			double lb, ub;
			// The numeric check runs only when both bounds convert to double; a value that also
			// converts gets an answer here, e.g. 300 against bounds 0 and 255 is rejected.
			if (f.LowerBound.TryConvertToDouble(out lb) && f.UpperBound.TryConvertToDouble(out ub))
			{
				double d;
				if (value.TryConvertToDouble(out d))
					return d.Between(lb, ub);
			}
			// An exception from isInRange leaves the result unknown, which is accepted; an
			// explicit out-of-range result throws instead of returning false.
			var fc = value as IFannedValueContainer;
			if (fc != null)
			{
				bool? r = null;
				try
				{
					r = fc.isInRange(f.LowerBound, f.UpperBound);
				}
				catch { }
				if (r == false)
					throw new Exception(string.Format("Value must be between {0} and {1}", f.LowerBound, f.UpperBound));
				return r ?? true;
			}
			return true;
		}
	}
}
