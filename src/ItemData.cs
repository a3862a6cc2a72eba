namespace PropertiesManager
{
    /// <summary>
    /// One entry of a drop-down: an id read back by the code and the text the box shows.
    /// </summary>
    class ItemData
    {
        public int ItemId;
        private string itemText;

        public ItemData(int id, string text)
        {
            ItemId = id;
            itemText = text;
        }

        public override string ToString()
        {
            return itemText;
        }
    }
}
