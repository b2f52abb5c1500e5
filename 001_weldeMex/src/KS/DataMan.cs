/*
 * DataMan is a component that answers two questions about a tree through events: how many children
 * a node has, and how to set up a newly created child. GetNodeChildren and InitChild turn such a
 * request into the matching event and return the answer the handlers leave in the event args.
 * DataMen is a named list of DataMan objects and DataMenSets is a list of DataMen. Each list has a
 * type converter that describes an instance as a call to its array constructor, so the Forms
 * designer can write the collection out as code.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Collections.Generic;

namespace weldeMex.KS
{
	/// <summary>
	/// DataMan manages a Tree's data.
	/// </summary>
	public class DataMan : Component
	{
		public DataMan()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// New components start enabled, so GetNodeChildren raises its event as soon as a
			// handler is attached.
			enabled = true;
		}

		// Summary:
		//     Initializes a new instance and adds it to the given container.
		//
		// Parameters:
		//   container:
		//     A System.ComponentModel.IContainer object.
		public DataMan(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			enabled = true;
		}
		
		/// <summary>
		/// Backing fields for the two events, read without a lock when the events are raised.
		/// </summary>
		private DataManGetChildrenEventHandler getChildren;
		private DataManChildInitEventHandler childInit;
		/// <summary>
		/// Gates only GetNodeChildren; InitChild ignores it.
		/// </summary>
		private bool             enabled;
		private int              tag;
		private IContainer       components;


		/// <summary>
		///     Gets or sets a value indicating whether the DataMan component will
		///     update data for this tree.
		/// Returns:
		///     True to update tree items; otherwise, false.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		/// <summary>
		///     Gets or sets any extra data you might want to store with the component.
		/// Returns:
		///     Any kind of int data.
		/// </summary>
		public int Tag
		{
			get
			{
				return tag;
			}
			set
			{
				tag = value;
			}
		}

		/// <summary>
		/// Occurs when the tree needs to know how many child nodes a given
		/// node has.Set the Count property of the event args to this number.
		/// </summary>
		public event DataManGetChildrenEventHandler GetChildren
		{
			// Adds a handler without a lock. The combined delegate is stored only if the field
			// still holds the value it was built from, and the loop retries otherwise, so a
			// handler added at the same moment by another thread is not lost.
			add
			{
				DataManGetChildrenEventHandler handler;
				DataManGetChildrenEventHandler prevHandler;
				do
				{
					handler = getChildren;
					DataManGetChildrenEventHandler newHandler = (DataManGetChildrenEventHandler)System.Delegate.Combine(handler, value);
					prevHandler = System.Threading.Interlocked.CompareExchange(ref getChildren, newHandler, handler);
				} while (prevHandler != handler);
			}
			// Uses the same compare-and-retry loop as add. Removing a handler that is not attached
			// leaves the field unchanged.
			remove
			{
				DataManGetChildrenEventHandler handler;
				DataManGetChildrenEventHandler prevHandler;
				do
				{
					handler = getChildren;
					DataManGetChildrenEventHandler newHandler = (DataManGetChildrenEventHandler)System.Delegate.Remove(handler, value);
					prevHandler = System.Threading.Interlocked.CompareExchange(ref getChildren, newHandler, handler);
				} while (prevHandler != handler);
			}
		}

		/// <summary>
		/// Occurs when a node is first created.Use this event to associate
		/// the node with your datasource, formatting properties, etc.
		/// </summary>
		public event DataManChildInitEventHandler ChildInit
		{
			add
			{
				DataManChildInitEventHandler handler;
				DataManChildInitEventHandler prevHandler;
				do
				{
					handler = childInit;
					DataManChildInitEventHandler newHandler = (DataManChildInitEventHandler)System.Delegate.Combine(handler, value);
					prevHandler = System.Threading.Interlocked.CompareExchange(ref childInit, newHandler, handler);
				} while (prevHandler != handler);
			}
			remove
			{
				DataManChildInitEventHandler handler;
				DataManChildInitEventHandler prevHandler;
				do
				{
					handler = childInit;
					DataManChildInitEventHandler newHandler = (DataManChildInitEventHandler)System.Delegate.Remove(handler, value);
					prevHandler = System.Threading.Interlocked.CompareExchange(ref childInit, newHandler, handler);
				} while (prevHandler != handler);
			}
		}
		
		/// <summary>
		/// Returns 0 when disabled or when no handler is attached. Several handlers share one args
		/// object, so the count left by the last one is returned; handlers setting 3 and then 5
		/// yield 5.
		/// </summary>
		public virtual int GetNodeChildren(ksNode node) 
		{
			if (enabled == true && getChildren != null) 
			{
				DataManGetChildrenEventArgs args = new DataManGetChildrenEventArgs(node);
				getChildren(this, args);
				return args.Count;
			}
			return 0;
		}

		/// <summary>
		/// Returns true when the child is null or no handler is attached. Otherwise it returns the
		/// Next flag the handlers leave.
		/// </summary>
		public virtual bool InitChild(ksNode child, object obj) 
		{
			if (child != null && childInit != null) 
			{
				DataManChildInitEventArgs args = new DataManChildInitEventArgs(child, obj);
				childInit(this, args);
				return args.Next;
			}
			return true;
		}

		/// <summary>
		/// MemberwiseClone copies the fields as they are, so the clone starts with the same
		/// handlers, Enabled and Tag. Since delegates are immutable, later subscriptions on either
		/// object do not reach the other.
		/// </summary>
		protected internal virtual DataMan Clone() 
		{
			return (DataMan)this.MemberwiseClone();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}

	// NodeEventArgs
	public class NodeEventArgs : EventArgs
	{
		public ksNode Node;

		public NodeEventArgs(ksNode node)
		{
			this.Node = node;
		}
	}

	// DataManGetChildrenEventArgs

	public class DataManGetChildrenEventArgs : NodeEventArgs
	{
		public int Count;

		public DataManGetChildrenEventArgs(ksNode node) : base(node) 
		{
		}
	}

	// DataManChildInitEventArgs

	public class DataManChildInitEventArgs : NodeEventArgs 
	{
		public object Obj;

		/// <summary>
		/// Defaults to true, so InitChild reports true unless a handler clears it.
		/// </summary>
		public bool Next = true;

		public DataManChildInitEventArgs(ksNode node, object obj) : base(node)
		{
			Obj = obj;
		}
	}

	#region DataMen
	[TypeConverterAttribute(typeof(DataMen.DataMenTypeConverter))]
	public class DataMen : List<DataMan>
	{
		#region Private Fields

		/// <summary>
		/// Name handed back to the constructor by the type converter.
		/// </summary>
		internal string     name = "";

		#endregion

		#region Construction

		public DataMen() : base()
		{

		}

		/// <summary>
		/// The converter's instance descriptor calls this constructor. Its parameter list must stay
		/// (DataMan[], string), or GetConstructor finds nothing.
		/// </summary>
		public DataMen(DataMan[] dm, string name) : base()
		{
			this.name = name;
			foreach (DataMan item in dm)
			{
				Add(item);
			}
		}

		/// <summary>
		/// Lets the designer turn a DataMen into an InstanceDescriptor that calls the array
		/// constructor with the items and the name.
		/// </summary>
		private class DataMenTypeConverter : TypeConverter
		{
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				if (destinationType == typeof(InstanceDescriptor))
				{
					return true;
				}
				return base.CanConvertTo(context, destinationType);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				if (destinationType == null)
				{
					throw new ArgumentNullException("destinationType");
				}

				if (destinationType == typeof(InstanceDescriptor) && value != null)
				{
					ConstructorInfo info = typeof(DataMen).GetConstructor(new Type[] { typeof(DataMan[]), typeof(string) });
					DataMen fd = value as DataMen;
					// Items are copied into a new array in list order.
					DataMan[] items = new DataMan[fd.Count];
					for (int i=0; i<fd.Count; i++)
					{
						items[i] = fd[i];
					}
					return new InstanceDescriptor(info, new object[] { items, fd.name });
				}
				return base.ConvertTo(context, culture,value, destinationType);
			}
		}
		#endregion
	}
	#endregion
	#region DataMenSets
	[TypeConverterAttribute(typeof(DataMenSets.DataMenSetsTypeConverter))]
	public class DataMenSets : List<DataMen>
	{
		#region Construction

		public DataMenSets() : base()
		{

		}

		public DataMenSets(DataMen[] dm) : base()
		{
			foreach (DataMen item in dm)
			{
				Add(item);
			}
		}

		/// <summary>
		/// Makes a shallow copy: the new list holds the same DataMen objects.
		/// </summary>
		public DataMenSets Clone()
		{
			return new DataMenSets(this.ToArray());
		}
		#endregion

		internal class DataMenSetsTypeConverter : TypeConverter
		{
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				if (destinationType == typeof(InstanceDescriptor))
				{
					return true;
				}
				return base.CanConvertTo(context, destinationType);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				if (destinationType == null)
				{
					throw new ArgumentNullException("destinationType");
				}

				if (destinationType == typeof(InstanceDescriptor) && value != null)
				{
					// Must match the DataMen[] constructor above.
					ConstructorInfo info = typeof(DataMenSets).GetConstructor(new Type[] { typeof(DataMen[]) });
					DataMenSets fd = value as DataMenSets;
					DataMen[] items = new DataMen[fd.Count];
					for (int i=0; i<fd.Count; i++)
					{
						items[i] = fd[i];
					}
					return new InstanceDescriptor(info, new  object[] { items});
				}
				return base.ConvertTo(context, culture,value, destinationType);
			}
		}
	}
	#endregion
}
