/*
 * Contract with a load hook and a method mapping one string to another.
 */
namespace PMPluginInterface
{
    public interface IPM
    {
        void OnLoad();
        string Check(string args);
    }
}
