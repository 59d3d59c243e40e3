/*
 * Asynchronous repository access for documents: list all records, fetch learning module groups,
 * fetch one record, download, and delete. Download and delete accept either a Guid or a full
 * QDocumentRecord, and every call wraps its result in a response carrying a value and an error.
 */
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Services {
  public interface IQRepositoryClient {

    Task<IQRepositoryClientResponse<IEnumerable<QDocumentRecord>>> GetAllDocumentsAsync();
    Task<IQRepositoryClientResponse<QLearningModuleGroupsResponse>> GetLearningModuleGroupsResponseAsync();

    Task<IQRepositoryClientResponse<QDocumentRecord>> GetDocumentAsync( Guid id );

    Task<IQRepositoryClientResponse<string>>  DownloadDocumentAsync( Guid id );
    Task<IQRepositoryClientResponse<string>>  DownloadDocumentAsync( QDocumentRecord documentRecord );

    Task<IQRepositoryClientResponse<bool>>    DeleteDocumentAsync( Guid id );
    Task<IQRepositoryClientResponse<bool>>    DeleteDocumentAsync( QDocumentRecord documentRecord );
  }

}
