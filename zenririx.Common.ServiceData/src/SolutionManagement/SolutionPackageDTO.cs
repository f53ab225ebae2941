/*
 * Package version record with a Guid id, a title and a description, with version and state held as
 * strings.
 */
using System;

namespace zenririx.Common.ServiceData.SolutionManagement;

public class SolutionPackageDTO
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Version { get; set; }
    public string State { get; set; }
}
