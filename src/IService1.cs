/*
 * Declares the WCF contract that exposes SaveERP as a JSON POST at /saveerp, with a wrapped body
 * so the argument sits under a member named SendingInfo.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using LORBEREN.PharmacyReservation.Data;

namespace LORBEREN.PharmacyReservation
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "/saveerp")]
        Boolean SaveERP(SendingInfo SendingInfo);
    }
}
