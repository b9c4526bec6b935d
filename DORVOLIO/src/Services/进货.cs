/*
 * Declares the 进货 service class, which has no members.
 */
using DORVOLIO.Core;
using DORVOLIO.vb;

namespace DORVOLIO.Services
{
    public class 进货
    {
    }
}
