/*
 * A named option whose ToString returns Name, so list controls show that text.
 */
namespace Brarinex.App.Model
{
    public class CategoryOption
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
