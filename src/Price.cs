/*
 * A price option holding an id, a label and a drawable resource, whose ToString returns the label
 * so that list widgets display it.
 */
namespace MivaTec
{
	public class Price
	{
		public int Id { get; set; } 
		public string Type { get; set; } 
		public int ResourceId { get; set; }

		public Price(int id, string type, int resource){
			Id = id;
			Type = type;
			ResourceId = resource;
		}

		public override string ToString ()
		{
			return Type;
		}
	}
}
