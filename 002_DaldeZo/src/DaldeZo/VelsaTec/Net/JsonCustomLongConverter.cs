using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using UnityEngine;

namespace DaldeZo.VelsaTec.Net
{
	/// <summary>
	/// Writes every long as a JSON string, for example 2112261910111 becomes "2112261910111". This
	/// keeps the full value for readers that parse numbers as doubles.
	/// </summary>
	public class JsonCustomLongConverter : CustomCreationConverter<long>
	{
		public override bool CanWrite => true;

		public override bool CanRead => false;

		/// <summary>
		/// Create is not used: with CanRead false, incoming longs (numbers or strings) are
		/// deserialized by the serializer's own handling.
		/// </summary>
		public override long Create(Type objectType)
		{
			return 0;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}

			writer.WriteValue(value.ToString());
		}
	}
}
