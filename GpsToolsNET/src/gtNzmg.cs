/*
 * Complex arithmetic on nz_complex values through pointers. Each helper writes a sum, difference
 * or real scaling into cr and returns cr, so calls can nest; cr may also be an operand.
 */
namespace GpsToolsNET
{
    struct nz_complex
    {
        public double r;
        public double i;
    }

    class gtNzmg
    {
        static unsafe nz_complex* cadd(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            cr->r = c1->r + c2->r;
            cr->i = c1->i + c2->i;
            return cr;
        }

        static unsafe nz_complex* csub(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            cr->r = c1->r - c2->r;
            cr->i = c1->i - c2->i;
            return cr;
        }

        static unsafe nz_complex* cscale(nz_complex* cr, nz_complex* c1, double sc)
        {
            cr->r = c1->r * sc;
            cr->i = c1->i * sc;
            return cr;
        }
     
    }
}
