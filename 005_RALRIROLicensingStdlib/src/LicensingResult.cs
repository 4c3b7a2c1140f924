namespace RALRIRO.Licensing.Stdlib
{
    /// <summary>
    /// Values are implied by position from Success as 0. Inserting or reordering members changes
    /// the numbers of every later result, so new results belong at the end.
    /// </summary>
    public enum LicensingResult
    {
        Success, //Everything is good
        UserDisabled, //User found, but is disabled
        IdNotFound, //GUID not found
        NameNotFound, //NAME was not found
        BadPassword, //User found, but bad password
        NoEntityAssociation, //User has no entity
        UserExists,
        EntityParentRequired, //Parent id not found
        EntityWrongParentType, //Wrong parent type specified
        EntityParentNotAllowed, //Parent not allowed for this entity type
        ImpersonationDenied,
        UserIdRequired, //No id specified for request that requires one
        UserNameRequired, //No name specified for request that requires one
        LicenceUnavailable, //Licence limit reached
        MacRequired, //Client MAC required but not provided.
        MacBadFormat, //Client MAC provided but doesn't pass inspection.
        TicketNotFound, //Ticket ID provided unknown,
        BorrowDisallowed, //User tried to borrow but account discourages that,
		HostDisallowed
	}
}
