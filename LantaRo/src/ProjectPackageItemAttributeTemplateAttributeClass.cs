/*
 * Creates and deletes attribute records that sit under a template, a template set and a project,
 * by sending them through a client to a named repository. Every method first builds an entity
 * graph in which the nested template, set and project objects carry the owner ids. It then passes
 * that graph to the client or base class together with a projection lambda that flattens the
 * nested ids into TemplateId, SetId and ProjectId. The Create methods return the created entity,
 * while the Request variants return a request message object. The delete and owner-update paths
 * fill the owner ids with Guid.Empty, and the delete paths pass the record id separately as a
 * string.
 */
namespace LantaRo
{
  using BRIRIBEX.Model.Enum;
  using System;
  using System.Linq.Expressions;
  using WSGSharp;

  /// <summary>
  /// Typed wrapper over OwnedClass for these attribute records, so that every call gets the same
  /// owner-id projection shape.
  /// </summary>
  public class ProjectPackageItemAttributeTemplateAttributeClass : OwnedClass<ProjectPackageItemAttributeTemplateAttribute>
  {
    /// <summary>
    /// The client and class name go straight to the base class, which the Create and Delete calls
    /// below depend on.
    /// </summary>
    public ProjectPackageItemAttributeTemplateAttributeClass(Client client, string className) : base(client, className) { }

    /// <summary>
    /// Builds the record from an explicit data type and a string value, unlike the generic overload
    /// further down.
    /// </summary>
    public ProjectPackageItemAttributeTemplateAttribute Create(
      string repositoryId,
      string name,
      AttributeDataType dataType,
      string value,
      Guid templateId,
      Guid setId,
      Guid projectId,
      string authenticationToken = null)
    {
      // The projection reaches through all three nested levels, so each nested object is created
      // here, even though only its Id is set.
      ProjectPackageItemAttributeTemplateAttribute instance =
        new ProjectPackageItemAttributeTemplateAttribute()
        {
          ProjectSetItemAttributeTemplate =
            new ProjectSetItemAttributeTemplate()
            {
              Id = templateId,
              PackageItemAttributeTemplatesSet =
                new ProjectPackageItemAttributeTemplatesSet()
                {
                  Id = setId,
                  Project =
                    new Project()
                    {
                      Id = projectId
                    }
                }
            },
          Name = name,
          DataType = dataType,
          Value = value
        };
      // The anonymous type decides which fields go into the create call: Name, DataType and Value,
      // plus the three flattened owner ids. The token defaults to null when the caller omits it.
      return Create(repositoryId, instance, x =>
      new
      {
        x.Name,
        x.DataType,
        x.Value,
        TemplateId = x.ProjectSetItemAttributeTemplate.Id,
        SetId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Id,
        ProjectId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Project.Id
      }, authenticationToken);
    }

    /// <summary>
    /// Builds the same instance and projection as Create, but returns the client's request message.
    /// It takes no authentication token.
    /// </summary>
    public ICreateRequestMessage<ProjectPackageItemAttributeTemplateAttribute> CreateRequest(
      string repositoryId,
      string name,
      AttributeDataType dataType,
      string value,
      Guid templateId,
      Guid setId,
      Guid projectId)
    {
      ProjectPackageItemAttributeTemplateAttribute instance =
        new ProjectPackageItemAttributeTemplateAttribute()
        {
          ProjectSetItemAttributeTemplate =
            new ProjectSetItemAttributeTemplate()
            {
              Id = templateId,
              PackageItemAttributeTemplatesSet =
                new ProjectPackageItemAttributeTemplatesSet()
                {
                  Id = setId,
                  Project =
                    new Project()
                    {
                      Id = projectId
                    }
                }
            },
          Name = name,
          DataType = dataType,
          Value = value
        };
      // Unlike Create, this calls m_client directly, with repositoryId after the projection and a
      // trailing true, the same flag the two delete calls pass.
      return m_client.CreateRequest(instance, x =>
      new
      {
        x.Name,
        x.DataType,
        x.Value,
        TemplateId = x.ProjectSetItemAttributeTemplate.Id,
        SetId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Id,
        ProjectId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Project.Id
      }, repositoryId, true
      );
    }

    /// <summary>
    /// The typed value replaces the separate data type and string arguments, so DataType and Value
    /// are left out of the initializer.
    /// </summary>
    public ProjectPackageItemAttributeTemplateAttribute Create<T>(
      string repositoryId,
      string name,
      T value,
      Guid templateId,
      Guid setId,
      Guid projectId,
      string authenticationToken = null)
    {
      ProjectPackageItemAttributeTemplateAttribute instance =
        new ProjectPackageItemAttributeTemplateAttribute()
        {
          ProjectSetItemAttributeTemplate =
            new ProjectSetItemAttributeTemplate()
            {
              Id = templateId,
              PackageItemAttributeTemplatesSet =
                new ProjectPackageItemAttributeTemplatesSet()
                {
                  Id = setId,
                  Project =
                    new Project()
                    {
                      Id = projectId
                    }
                }
            },
          Name = name
        };
      // This must run before Create, because the projection reads DataType and Value from the
      // instance after this call.
      instance.SetValue<T>(value);
      return Create(repositoryId, instance, x =>
      new
      {
        x.Name,
        x.DataType,
        x.Value,
        TemplateId = x.ProjectSetItemAttributeTemplate.Id,
        SetId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Id,
        ProjectId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Project.Id
      }, authenticationToken);
    }

    /// <summary>
    /// Only the record id and repository identify the target here; the owner ids are not parameters
    /// of this override.
    /// </summary>
    public override void Delete(
      string repositoryId,
      Guid id,
      string authenticationToken = null)
    {
      // The owner ids are Guid.Empty, but the nested objects are still built so that the
      // projection can dereference every level.
      var instance =
        new ProjectPackageItemAttributeTemplateAttribute()
        {
          ProjectSetItemAttributeTemplate =
            new ProjectSetItemAttributeTemplate()
            {
              Id = Guid.Empty,
              PackageItemAttributeTemplatesSet =
                new ProjectPackageItemAttributeTemplatesSet()
                {
                  Id = Guid.Empty,
                  Project =
                    new Project()
                    {
                      Id = Guid.Empty
                    }
                }
            }
        };
      // Guid.ToString() gives the default hyphenated form, for example
      // 00000000-0000-0000-0000-000000000000 for Guid.Empty. The token is passed on, followed by
      // true.
      m_client.Delete(id.ToString(), instance, x =>
      new
      {
        TemplateId = x.ProjectSetItemAttributeTemplate.Id,
        SetId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Id,
        ProjectId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Project.Id
      }, repositoryId, authenticationToken, true);
    }

    /// <summary>
    /// Mirrors Delete, but returns a request message from the client and takes no token.
    /// </summary>
    public override IDeleteRequestMessage<ProjectPackageItemAttributeTemplateAttribute> DeleteRequest(
      string repositoryId,
      Guid id)
    {
      var instance =
        new ProjectPackageItemAttributeTemplateAttribute()
        {
          ProjectSetItemAttributeTemplate =
            new ProjectSetItemAttributeTemplate()
            {
              Id = Guid.Empty,
              PackageItemAttributeTemplatesSet =
                new ProjectPackageItemAttributeTemplatesSet()
                {
                  Id = Guid.Empty,
                  Project =
                    new Project()
                    {
                      Id = Guid.Empty
                    }
                }
            }
        };
      // The projection carries only the three owner ids, with no Name, DataType or Value.
      return m_client.DeleteRequest(id.ToString(), instance, x =>
      new
      {
        TemplateId = x.ProjectSetItemAttributeTemplate.Id,
        SetId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Id,
        ProjectId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Project.Id
      }, repositoryId, true
      );
    }

    /// <summary>
    /// Adds the owner-id projection to the supplied builder, using the same Guid.Empty-filled graph
    /// as the delete paths.
    /// </summary>
    protected override void AddOwnerUpdateExpression(
      System.Guid id,
      IExpressionBuilder<ProjectPackageItemAttributeTemplateAttribute> exprBuilder)
    {
      var instance =
        new ProjectPackageItemAttributeTemplateAttribute()
        {
          ProjectSetItemAttributeTemplate =
            new ProjectSetItemAttributeTemplate()
            {
              Id = Guid.Empty,
              PackageItemAttributeTemplatesSet =
                new ProjectPackageItemAttributeTemplatesSet()
                {
                  Id = Guid.Empty,
                  Project =
                    new Project()
                    {
                      Id = Guid.Empty
                    }
                }
            }
        };
      // The builder receives the instance and the same three-field projection that the delete
      // calls use.
      exprBuilder.Add(instance, x =>
      new
      {
        TemplateId = x.ProjectSetItemAttributeTemplate.Id,
        SetId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Id,
        ProjectId = x.ProjectSetItemAttributeTemplate.PackageItemAttributeTemplatesSet.Project.Id
      });
      return;
    }
  }
}
