namespace LWSIMCServer
{
    /// <summary>
    /// A collection group (CIM_CollectionGroups) as the report engines read it: its name,
    /// description and owner; a public group has no owner.
    /// </summary>
    public class CollectionGroup
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public CollectionGroupOwner Owner { get; set; }
    }

    public class CollectionGroupOwner
    {
        public string FullName { get; set; }
    }
}
