/*
 * Converts diagram property values to strings and back for persistence, and supports only the
 * node-description-visibility property. ToDto stores the value's ToString text, and FromDto parses
 * that text back as a nullable bool. Any other key throws NotSupportedException in either
 * direction.
 */
using System;
using Lorvaren.SoftVis.Diagramming.Implementation.Persistence;
using Lorvaren.SoftVis.Diagramming.Persistence.V1;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation.Persistence
{
	/// <summary>
	/// Converts a Roslyn diagram property to its DTO.
	/// </summary>
	public sealed class RoslynDiagramPropertyDtoMapper : IDiagramPropertyDtoMapper
	{
		public string ToDto(string key, object value)
		{
			switch (key)
			{
                case DiagramPropertyNames.AreNodeDescriptionsVisibleName:
					// A null value yields a null string, which FromDto maps back to a null bool.
					return value?.ToString();

				default:
					throw new NotSupportedException($"The serialization of property {key} is not supported.");
			}
		}

		public object FromDto(string key, string valueDto)
		{
			switch (key)
			{
				case DiagramPropertyNames.AreNodeDescriptionsVisibleName:
					return DeserializeNullableBool(valueDto);

				default:
					throw new NotSupportedException($"The deserialization of property {key} is not supported.");
			}
		}

		private static object DeserializeNullableBool(string valueDto)
		{
			// Boolean.Parse reads the "True"/"False" text that bool.ToString writes, and throws on
			// any other text.
			return valueDto != null ? Boolean.Parse(valueDto) : (bool?)null;
		}
    }
}
