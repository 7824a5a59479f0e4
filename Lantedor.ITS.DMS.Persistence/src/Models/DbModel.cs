/*
 * Base for every persistence model. It gives each one a numeric Id key and a ToString that lists
 * all public properties.
 */
using System.Text;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    public class DbModel
    {
        public int Id { get; set; }

        protected DbModel()
        {
        }

        public override string ToString()
        {
            var output = new StringBuilder();
            var properties = this.GetType().GetProperties();
            foreach (var prop in properties)
            {
                // Writes one Name:Value line per public property, for example Id:3. Subclasses
                // such as Dms override this with a shorter form.
                output.AppendLine($"{prop.Name}:{this.GetType().GetProperty(prop.Name).GetValue(this)}");
            }

            return output.ToString();
        }
    }
}
