/*
 * Entity type that adds no members of its own to People.
 */
namespace Draleria.TVSPro.DTO
{
    public class ContactPeople : People
    {
    }
}
