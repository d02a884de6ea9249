// Stand-in for Windows Workflow Foundation 3 (System.Workflow.*, .NET Framework on Windows only):
// the members these workflow steps use, and an ActivityExecutionContext that holds the runtime
// services and runs an activity as a workflow host does.
using System;
using System.Collections.Generic;

namespace System.Workflow.ComponentModel
{
	public enum ActivityExecutionStatus { Closed }

	public class DependencyProperty
	{
		internal object DefaultValue;

		public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
		{
			return new DependencyProperty { DefaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null };
		}
	}

	public class Activity
	{
		private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

		public Activity() { }
		public Activity(string name) { Name = name; }

		public string Name { get; set; }
		public Guid WorkflowInstanceId { get; internal set; }

		public object GetValue(DependencyProperty property)
		{
			return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
		}

		public void SetValue(DependencyProperty property, object value)
		{
			values[property] = value;
		}

		protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
		{
			return ActivityExecutionStatus.Closed;
		}
	}

	public class ActivityExecutionContext
	{
		private readonly object[] services;

		public ActivityExecutionContext(params object[] services)
		{
			this.services = services;
		}

		public object GetService(Type serviceType)
		{
			return Array.Find(services, serviceType.IsInstanceOfType);
		}

		public ActivityExecutionStatus ExecuteActivity(Activity activity)
		{
			activity.WorkflowInstanceId = Guid.NewGuid();
			return activity.Execute(this);
		}
	}
}

namespace System.Workflow.ComponentModel.Compiler
{
	public enum ValidationOption { Optional, Required }

	public class ValidationOptionAttribute : Attribute
	{
		public ValidationOptionAttribute(ValidationOption validationOption) { }
	}
}

namespace System.Workflow.ComponentModel.Design
{
	// Only the namespace is imported by the steps; this marks it.
	internal class Designer { }
}
