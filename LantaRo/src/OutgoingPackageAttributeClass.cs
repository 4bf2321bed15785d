using WSGSharp;
using System;
using System.Linq.Expressions;
using BRIRIBEX.Model.Enum;


namespace LantaRo
{
  /// <summary>
  /// Repository access for package attributes; every attribute is owned by one outgoing package, so
  /// delete and update requests carry the package link.
  /// </summary>
  public class OutgoingPackageAttributeClass : OwnedClass<OutgoingPackageAttribute>
  {

    // class constructor
    public OutgoingPackageAttributeClass(WSGSharp.Client client, string className) : base(client, className)
    {
    }

    /***
      Creates Attribute of one of the following data types:
      Date, DateTime, Decimal, Int, String

      Ensures that the Value and Type columns are populated appropriately
    */
    public OutgoingPackageAttribute
      Create(string repositoryId, string name, AttributeDataType dataType,
        string value, Guid outgoingPackageId, string authenticationToken = null)
    {
      OutgoingPackageAttribute outgoingPackageAttribute = new OutgoingPackageAttribute ();
      outgoingPackageAttribute.Package = new OutgoingPackage () { Id = outgoingPackageId };
      outgoingPackageAttribute.Name = name;
      outgoingPackageAttribute.DataType = dataType;
      outgoingPackageAttribute.Value = value;

      // The projection names the columns sent on create; leaving Package out would create an
      // attribute with no owning package.
      return Create (repositoryId, outgoingPackageAttribute,
        x => new { x.Package, x.Name, x.DataType, x.Value }, authenticationToken);
    }

    /***
      Creates Attribute of one of the following data types:
      Date, DateTime, Decimal, Int, String

      Ensures that the Value and Type columns are populated appropriately
    */
    public OutgoingPackageAttribute
      Create<T>(string repositoryId, string name, T value, Guid outgoingPackageId, string authenticationToken = null)
    {
      OutgoingPackageAttribute outgoingPackageAttribute = new OutgoingPackageAttribute () 
      { 
        Package = new OutgoingPackage () { Id = outgoingPackageId }, Name = name
      };

      // SetValue fills DataType and Value from T, so the caller passes no AttributeDataType here.
      outgoingPackageAttribute.SetValue<T> (value);

      // Same column list as the non-generic overload; DataType comes from SetValue rather than an
      // argument.
      return Create (repositoryId, outgoingPackageAttribute,
        x => new { x.Package, x.Name, x.DataType, x.Value }, authenticationToken);
    }

    // override to include Owner.Id in expression
    public override void Delete(string repositoryId, Guid id, string authenticationToken = null)
    {
      // The template's Package.Id is Guid.Empty, so only the shape of the x.Package.Id expression
      // matters here, not its value.
      m_client.Delete<OutgoingPackageAttribute, Guid> (id.ToString(),
        new OutgoingPackageAttribute () { Package = new OutgoingPackage () { Id = Guid.Empty } },
        x => x.Package.Id,
        repositoryId,
        authenticationToken,
        true);
    }

    // override to include Owner.Id in expression
    public override IDeleteRequestMessage<OutgoingPackageAttribute> DeleteRequest(string repositoryId, Guid id)
    {
      // Mirrors Delete, so a batched request and an immediate delete carry the same owner
      // expression.
      return m_client.DeleteRequest<OutgoingPackageAttribute, Guid> (id.ToString(),
        new OutgoingPackageAttribute () { Package = new OutgoingPackage () { Id = Guid.Empty } },
        x => x.Package.Id,
        repositoryId,
        true);
    }

    // need to include owner in expression for replace verb to work
    protected override void AddOwnerUpdateExpression(Guid id, IExpressionBuilder<OutgoingPackageAttribute> exprBuilder)
    {
      // Only the Package member is read for the expression; Guid.Empty fills the required
      // instance.
      OutgoingPackageAttribute outgoingPackageAttribute = new OutgoingPackageAttribute
      { Package = new OutgoingPackage () { Id = Guid.Empty } };

      exprBuilder.Add<OutgoingPackage> (outgoingPackageAttribute, x => x.Package);
    }


  }
}
