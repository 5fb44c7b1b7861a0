/*
 * Pairs an Id with display Text and a Group for combo-box entries, in int and byte variants.
 */
namespace RotameterTools
{
    public class ComboItem
    {
        public int Id { get; set; }

        public string Text { get; set; }

        public int Group { get; set; }
    }

    public class ComboItem_byte
    {
        public byte Id { get; set; }

        public string Text { get; set; }

        public byte Group { get; set; }
    }
}
