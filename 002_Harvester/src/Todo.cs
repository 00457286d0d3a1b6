/*
 * Declares an empty class in the Harvester namespace with no members.
 */
namespace Harvester
{
    class Todo
    {

    }
}
