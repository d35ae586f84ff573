/*
 * Numbers the record kinds: Contact through User run 0 to 11, Unknown is -1 and CustomEntity
 * stands apart at 99.
 */
namespace ACTFMFunctions
{
    public enum EntityType
    {
        Unknown = -1,
        Contact = 0,
        Company = 1,
        Group = 2,
        Opportunity = 3,
        SecondaryContact = 4,
        Note = 5,
        History = 6,
        Activity = 7,
        Task = 8,
        Product = 9,
        Relationship = 10,
        User = 11,
        CustomEntity = 99,
    }
}
