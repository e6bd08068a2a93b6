/*
 * Records one placement of a template at grid cell X, Z, with a hash and four numeric parameters.
 * The constructor takes the hash first, before the coordinates, and copies each argument into its
 * field.
 */
namespace CaveIn
{

    public class TemplateInstance
    {
        public int X;
        public int Z;
        public int Template;
        public int TemplateHash;
        public double P1;
        public double P2;
        public double P3;
        public double P4;

        public TemplateInstance(int hash, int x, int z, int template, double p1, double p2, double p3, double p4)
        {
            TemplateHash = hash;
            X = x;
            Z = z;
            Template = template;
            P1 = p1;
            P2 = p2;
            P3 = p3;
            P4 = p4;
        }
    }
}
