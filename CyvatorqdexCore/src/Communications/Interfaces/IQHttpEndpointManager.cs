/*
 * Manages which HTTP endpoint is active. The endpoint comes either from a table keyed by endpoint
 * type or from a custom string. Each switch is announced through events raised before the change,
 * on failure, and after the change. ChangeTo and ChangeToCustom report success as a bool, and
 * CanChange is a settable flag.
 */
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Communications.Interfaces
{
    public interface IQHttpEndpointManager
    {
        event EventHandler EndpointWillChange;

        event EventHandler EndpointChangeFailure;

        event EventHandler EndpointHasChanged;

        string DefaultEndpoint { get; set; }

        Dictionary<QManageEndpointType, string> Endpoints { get; }

        QManageEndpointType CurrentType { get; }

        string CurrentEndpoint { get; }

        bool CanChange { get; set; }

        bool ChangeTo(QManageEndpointType type);

        bool ChangeToCustom(string endpoint);
    }
}
