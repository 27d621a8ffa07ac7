/*
 * Base for tool-window property panels that react to scene changes in the current programmer
 * session. The constructor subscribes to programmer-session changes, and each change moves this
 * panel's SceneChanged listener on the "Programmer/" plus session-name channel from the old
 * session to the new one. Matching messages trigger OnProgrammerSceneChanged, and every message is
 * then passed to OnMessage. When the connection closes, subclasses release their facades through
 * ClearAllFacades.
 */
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using System;

namespace Lumos.GUI.BaseWindow
{
	public abstract class AbstractPropertyPanel : ToolWindow, IMessageListener
	{
		protected AbstractPropertyPanel() : this(true) { }
		protected AbstractPropertyPanel(bool createHandle) : base(createHandle)
		{
			ConnectionManager.getInstance().ProgrammerSessionChanged += Connection_ProgrammerSessionChanged;

			// Passing null as the old session only registers, which covers a session that already
			// exists when the panel is built.
			Connection_ProgrammerSessionChanged(ConnectionManager.getInstance().ProgrammerSession, null);
		}

		private void Connection_ProgrammerSessionChanged(Facade.GUISession.ISessionFacade newSession, Facade.GUISession.ISessionFacade oldSession)
		{
			if (oldSession != null)
				ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + ((IGUISession)oldSession).Name, "SceneChanged");
			if (newSession != null)
				ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + ((IGUISession)newSession).Name, "SceneChanged");
		}

		void IMessageListener.onMessage(IMessage message)
		{
			// Only a GenericMessage with MessageID "SceneChanged" and a non-null UniqueID starting
			// with "SceneChanged" counts as a scene change.
			if (message is GenericMessage && "SceneChanged".Equals(((AbstractMessage)message).MessageID) && ((AbstractMessage)message).UniqueID != null && ((AbstractMessage)message).UniqueID.StartsWith("SceneChanged"))
			{
				OnProgrammerSceneChanged();
			}
			OnMessage(message);
		}

		protected virtual void OnMessage(IMessage message) {}
		protected virtual void OnProgrammerSceneChanged() {}

		protected abstract void ClearAllFacades();

		/// <summary>
		/// Set by panels that follow ThemeManager.ThemeChanged themselves and colour their own controls.
		/// </summary>
		public bool HandleThemeChanges { get; protected set; }

		public override void connectionClosing()
		{
			base.connectionClosing();
			ClearAllFacades();
		}
	}
}
