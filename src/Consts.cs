static class Consts
{
    // {0}: the type assigned to, {1}: the type of the value
    public const string ValueAssignment = "A value of type {1} cannot be assigned to {0}.";

    // {0}: the value type that a null was checked against
    public const string ValueNull = "A null value cannot be assigned to the value type {0}.";

    public const string UnSupportedFieldSizeMessase = "Unsupported field size: only 1, 2, 4 or 8 bytes can be converted.";
}
