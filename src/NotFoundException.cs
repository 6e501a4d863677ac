/*
 * Exception without members; CXDReader catches it and answers "Not Available".
 */
using System;

namespace Welririx.Core.CXD
{
    public class NotFoundException : Exception
    {
    }
}
