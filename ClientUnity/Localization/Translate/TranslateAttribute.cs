using System;

namespace BelsaNex.ClientUnity.Localization.Translate
{
	/// <summary>
	/// Translate array attribute.
	/// 
	/// AttributeUsage: Field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class TranslateArrayAttribute : Attribute
	{
		private readonly string defaultValue;
		public readonly bool init;

		public TranslateArrayAttribute() : this(TranslateAttribute.TodoText, false)
		{ }

		public TranslateArrayAttribute(bool init) : this(TranslateAttribute.TodoText, init)
		{ }

		public TranslateArrayAttribute(string defaultValue, bool init = false)
		{
			this.defaultValue = defaultValue;
			this.init = init;
		}

		/// <summary>
		/// Virtual so subclasses can supply a different default.
		/// </summary>
		public virtual string DefaultValue
		{
			get
			{
				return defaultValue;
			}
		}
	}

	/// <summary>
	/// Translate attribute.
	/// 
	/// AttributeUsage: Class, Field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class TranslateAttribute : Attribute
	{
		/// <summary>
		/// Placeholder default for both attributes when no default value is given.
		/// </summary>
		public static readonly string TodoText = "todo";

		private readonly string defaultValue;
		public readonly bool init;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BelsaNex.ClientUnity.Localization.Translate.TranslateAttribute"/> class.
		/// Defaults to setting "init" to false, and default value "todo"
		/// </summary>
		public TranslateAttribute() : this(TodoText, false)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BelsaNex.ClientUnity.Localization.Translate.TranslateAttribute"/> class.
		/// Defaults to settng "init" to false.
		/// </summary>
		/// <param name="defaultValue">Default value.</param>
		public TranslateAttribute(string defaultValue, bool init = false)
		{
			this.defaultValue = defaultValue;
			this.init = init;
		}

		/// <summary>
		/// Virtual so subclasses can supply a different default; it returns the constructor value
		/// unchanged otherwise.
		/// </summary>
		public virtual string DefaultValue
		{
			get
			{
				return defaultValue;
			}
		}
	}
}
