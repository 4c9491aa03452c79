using System;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.UI.LiveData;
using ZalvaTro.Download.Context;

namespace ContentManager.UI
{
	/// <summary>
	/// Links the property controls of one <see cref="EntityPropertiesForm"/>: the OK button is enabled only while
	/// every control whose validity is enforced holds a valid value.
	/// </summary>
	public class EntityPropertiesMediator
	{
		EntityPropertiesForm _owner;

		public EntityPropertiesMediator(IPlayerContext context)
		{
			Context = context;
		}

		public IPlayerContext Context { get; }

		/// <summary>The form whose controls this mediator links.</summary>
		public EntityPropertiesForm Owner
		{
			get { return _owner; }
			set
			{
				_owner = value;
				OnOwnerChanged();
			}
		}

		/// <summary>Links the controls the owner already holds (those added later register as they are added).</summary>
		protected virtual void OnOwnerChanged()
		{
			foreach (var epc in Owner.AllPropertiesControls)
			{
				RegisterPropertiesControl(epc);
			}
			CheckOkButton();
		}

		/// <summary>The address the form's dialogs fetch data from (none here).</summary>
		protected internal virtual DynamicUrl DialogUrl => null;

		protected internal virtual void RegisterPropertiesControl(EntityPropertiesControl epc)
		{
			epc.StateChanged -= PropertiesControl_Changed;
			epc.IsValidChanged -= PropertiesControl_Changed;
			epc.StateChanged += PropertiesControl_Changed;
			epc.IsValidChanged += PropertiesControl_Changed;
		}

		public void CheckOkButton()
		{
			if (Owner == null)
				return;
			Owner.OkButton.Enabled = Owner.AllPropertiesControls.All(c => !c.IsValidityEnforced || c.IsValid);
		}

		void PropertiesControl_Changed(object sender, EventArgs e) => CheckOkButton();
	}

	/// <summary>
	/// The mediator of a detail form opened from a master form: it works in the master's context.
	/// </summary>
	public class DetailPropertiesMediator : PropertiesMediator
	{
		public DetailPropertiesMediator(EntityPropertiesMediator masterMediator)
			: base(masterMediator.Context)
		{
		}
	}

	/// <summary>Makes the mediator for an entity's properties form.</summary>
	public static class EntityPropertiesMediatorFactory
	{
		/// <summary>Contents get the live-data mediator (address and data format linked), other entities the plain one.</summary>
		public static EntityPropertiesMediator New(ILevel entity, IPlayerContext context)
		{
			return entity is Content ? new PropertiesMediator(context) : new EntityPropertiesMediator(context);
		}
	}
}
