namespace AlmeNia.OnAir.Library
{
    /// <summary>
    /// An entry of an options menu.
    /// </summary>
    public class MenuItem : Item
    {
        public string Name { get; set; }
        public bool IsGroup => false;
        public bool HasOptions { get; set; }
        public string Title { get; set; }
        public string HelpText { get; set; }
        public bool IsOn { get; set; }
    }
}
