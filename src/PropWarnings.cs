namespace ZenriVel.Preview
{
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>Defines a class containing warnings that can be associated with a specific prop.</summary>
	[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
	public class PropWarnings
	{
		/// <summary>Initializes a new instance of the <see cref="PropWarnings"/> class.</summary>
		/// <param name="prop">Prop source for the warnings.</param>
		public PropWarnings(PropClass prop)
		{
			this.Prop = prop;
			// Starts empty so FirstChannel is never null before a channel is known.
			this.FirstChannel = string.Empty;
		}

		/// <summary>Gets the prop source for this warning.</summary>
		public PropClass Prop { get; }

		/// <summary>Gets the list of string warnings.</summary>
#pragma warning disable CA1002
		public List<string> Warnings { get; } = new List<string>();
#pragma warning restore CA1002

		/// <summary>Gets or sets the first channel associated with the
		/// issue.</summary>
		public string FirstChannel { get; set; }
	}
}
