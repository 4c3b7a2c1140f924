/*
 * Returns a container listing as a single LINQ to XML element rather than as typed objects.
 */
using System.Xml.Linq;

namespace RALRIRO.Licensing.Stdlib
{
    public sealed class ContainerListResponse
    {
        public XElement ListElement { get; set; }
	}
}
