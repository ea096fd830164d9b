/*
 * Holds a char Name with a byte Base, First and Last flags and a byte ID, all set together by the
 * constructor.
 */
namespace PRL0HA216V2.PCode 
{
	internal class Character
	{
		public char Name { get; set; }
		public byte Base { get; set; }
		public bool First { get; set; }
		public bool Last { get; set; }
		public byte ID { get; set; }

		public Character(char Name, byte Base, bool First, bool Last, byte ID)
		{
			this.Name = Name;
			this.Base = Base;
			this.First = First;
			this.Last = Last;
			this.ID = ID;
		}
	}
}
