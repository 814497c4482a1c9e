/*
 * Kinds of host an application runs as; unknown is the default value.
 */
namespace g
{
    public enum app_run_type_enum
    {
        unknown,
        form,
        console,
        service,
        web,
    }
}
