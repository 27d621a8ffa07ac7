/*
 * Builds a playground window that hosts an InputViewControl filled with a fixed sample graph: two
 * input nodes, one middle node with visibility-toggling ports, one output node, and a single edge
 * into the middle node. The constructor wires three handlers that share the locals it created.
 * Double-click flips two ports' visibility, the mouse wheel flips every node's footer, and an
 * application idle handler writes random preview values into every port. Dispose removes the idle
 * handler again.
 */
using System;
using System.Windows.Forms;
using org.symefen.lumos.XNAViews.InputView;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Lumos.GUI.Windows.Playground.ToyDepartment
{
    public class InputViewControlTestForm : Lumos.GUI.BaseWindow.ToolWindow
    {
		/// <summary>Necessary for Windows.Forms.Designer</summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>Idle handler that refreshes the port preview values</summary>
		private EventHandler idleHandler;
    
    	#region Constructor / Dispose ..
    	/// <summary>Initialization of form</summary>
    	public InputViewControlTestForm() 
    	{
    		InitializeComponent();
            {
                // The control is created first because the edge below needs its LineFactory and
                // the ConnectionSet needs the control itself.
                InputViewControl ivc = new InputViewControl(true);
                ivc.Dock = DockStyle.Fill;
                this.Controls.Add(ivc);

                OutputPort port1out = new OutputPort(Guid.NewGuid().ToString(), "RemoteInput", "I");
                OutputPort port1out_in = new OutputPort(Guid.NewGuid().ToString(), "RemoteInput", "I");
                
                InputPort port2in_b = new InputPort(Guid.NewGuid().ToString(), "Blub", "B");
                InputPort port2in_vis = new InputPort(Guid.NewGuid().ToString(), "Visible", "Vis", false);
                OutputPort port2out_a = new OutputPort(Guid.NewGuid().ToString(), "Döner", "D");
                OutputPort port2out_f = new OutputPort(Guid.NewGuid().ToString(), "mit", "m");
                OutputPort port2out_z = new OutputPort(Guid.NewGuid().ToString(), "Zwiebeln", "Z");
                OutputPort port2out_vis = new OutputPort(Guid.NewGuid().ToString(), "Visible", "Vis", false) { Visible = true };
                
                InputPort port3in = new InputPort(Guid.NewGuid().ToString(), "RemoteOutput", "O");

                List<Node> listNode = new List<Node>()
                {
                    new InputNode(Guid.NewGuid().ToString(), "InputNode 1", new Vector2(150f, 200f), new OutputPort[] { port1out }),
                    new InputNode(Guid.NewGuid().ToString(), "InputNode 2", new Vector2(150f, 220f), new OutputPort[] { port1out_in }),
                    new Node(Guid.NewGuid().ToString(), "Node", new Vector2(400f, 400f), new InputPort[] { port2in_b, port2in_vis }, new OutputPort[] { port2out_a, port2out_f, port2out_z, port2out_vis }),                    
                    new OutputNode(Guid.NewGuid().ToString(), "OutputNode", new Vector2(650f, 200f), new InputPort[] { port3in }),
                };

                // Only port1out is connected; port1out_in and the middle node's other ports start
                // unconnected.
                List<Edge> listEdge = new List<Edge>()
                {
                    new Edge(port1out, port2in_b, ivc.LineFactory)
                };
                
                ConnectionSet cs = new ConnectionSet(ivc, listNode, listEdge);
                // The idle handler reads its ports through ivc.ConnectionSet, so it works on
                // whatever set is assigned here.
                ivc.ConnectionSet = cs;

                // Each port is flipped on its own, so if the two start with different visibility
                // they stay opposite after every double-click.
                ivc.DoubleClick += (o, e) => {
                    if (port2out_vis.Visible) port2out_vis.Visible = false;
                    else port2out_vis.Visible = true;
                    if (port2in_vis.Visible) port2in_vis.Visible = false;
                    else port2in_vis.Visible = true;
                };

                ivc.MouseWheel += (o, e) => {
                    // The first node's footer state decides the value written to all four nodes,
                    // so mixed footers become uniform after one wheel event.
                    if (listNode[0].FooterVisible) listNode.ForEach(n => n.FooterVisible = false);
                    else listNode.ForEach(n => n.FooterVisible = true);
                };

                idleHandler = (o, e) =>
                {
                    // Application.Idle keeps firing while the form is hidden, so this check skips
                    // the update then; a new Random is built on each idle pass, and every port
                    // gets a non-negative number as text.
                    if (this.Visible)
                    {
                        var rnd = new Random();
                        foreach (var item in ivc.ConnectionSet.Ports)
                        {
                            item.PreviewValue = rnd.Next().ToString();
                        }
                    }
                };
                Application.Idle += idleHandler;
            }
    	}
    
    	/// <summary>Disposes of resources used by this form</summary>
    	/// <param name="disposing">true e.g. if resources should be disposed</param>
    	protected override void Dispose(bool disposing)
    	{
    		if (disposing)
    		{
    			// Application.Idle is static, so without this the handler would keep running and
    			// keep this form reachable after disposal.
    			Application.Idle -= idleHandler;
    			if (components != null)
    			{
    				components.Dispose();
    			}
    		}
    		base.Dispose(disposing);
    	}
    	#endregion
		
    
    	/// <summary>Method required for Designer support</summary>
    	private void InitializeComponent()
    	{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Text = "InputViewControlTestForm";
    	}
    }
}
