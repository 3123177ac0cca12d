/*
 * Routes each incoming socket message to the command handler registered for its operation and
 * delivers the result back. The constructor registers a fixed set of handlers keyed by
 * GetCommandType; Handle wraps one message in a logging session, and HandleCommand parses it first
 * as BasePayload to read the operation, then again as that handler's own payload type. Results and
 * errors are wrapped where needed and sent either by HTTP through MonoConnector or over the socket
 * through SocketSender, chosen by the payload's callback type. WebSocketPipe assigns SocketSender
 * in its constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using Resto.Front.Api.qualaTec.mono.processors.input.payloads;
using Resto.Front.Api.qualaTec.mono.processors.logic.handlers;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;
using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.exceptions;
using Resto.Front.Api.qualaTec.mono.utils;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

namespace Resto.Front.Api.qualaTec
{
    public class SocketRequestsHandler
    {
        private readonly MonoConnector monoConnector;
        private const string HTTP_REQUEST = "HttpRequest";
        private const string SOCKET = "socket";

        public ISocketSender SocketSender { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when a handler for the same command type is
        /// already registered, so each operation name maps to exactly one handler.
        /// </summary>
        public void RegisterCommandHandler(ICommandHandler commandHandler)
        {
            handlers.Add(commandHandler.GetCommandType(), commandHandler);
        }

        private readonly Dictionary<String, ICommandHandler> handlers =
            new Dictionary<String, ICommandHandler>();

        public SocketRequestsHandler(MonoConnector monoConnector)
        {
            this.monoConnector = monoConnector;
            RegisterCommandHandler(new PaymentTypesCommandHandler());
            RegisterCommandHandler(new CreateOrderCommandHandler());
            RegisterCommandHandler(new GetBillCommandHandler(CommonServiceRegistry.OrderInfoLogic));
            RegisterCommandHandler(new PayBillCommandHandler(CommonServiceRegistry.PayOrderLogicProvider));
            RegisterCommandHandler(new CategoriesCommandHandler(CommonServiceRegistry.CategoriesInfoLogic));
            RegisterCommandHandler(new UserInfoCommandHandler(CommonServiceRegistry.UsersInfoLogic));
            RegisterCommandHandler(new HallPlansInfoCommandHandler());
            RegisterCommandHandler(new TableInfoCommandHandler());
            RegisterCommandHandler(new VersionInfoCommandHandler(CommonServiceRegistry.SystemPropertiesProvider));
            RegisterCommandHandler(new ShowMessageCommandHandler());
            RegisterCommandHandler(new GetLogsCommandHandler(CommonServiceRegistry.LogsRestoLogic));
            RegisterCommandHandler(new MenuInfoCommandHandler(CommonServiceRegistry.MenuInfoLogic));
            RegisterCommandHandler(new DebugMenuCommandHandler(CommonServiceRegistry.MenuInfoLogic));
            RegisterCommandHandler(new SetSettingCommandHandler(CommonServiceRegistry.PropertyHolder));
            RegisterCommandHandler(new StopListCommandHandler());
            RegisterCommandHandler(new CheckProductsRestrictionsHandler(CommonServiceRegistry.ProductCheckerService));
            RegisterCommandHandler(new CreateOrderOnTableHandler(CommonServiceRegistry.OrderCreationService));
            RegisterCommandHandler(new SplitOrderHandler(new SplitService(CommonServiceRegistry.Credentials, CommonServiceRegistry.OrderInfoLogic)));
            RegisterCommandHandler(new OrdersCacheUpdateCommandHandler(CommonServiceRegistry.OrderCachingService));
            RegisterCommandHandler(new ApplyGiftsHandler(CommonServiceRegistry.Credentials, CommonServiceRegistry.OrderInfoLogic));
        }

        /// <summary>
        /// Exceptions that escape HandleCommand, from the first parse and handler lookup or from
        /// sending the callback, are logged here and stop here, so the caller never sees them and
        /// no error reply is sent for them.
        /// </summary>
        public void Handle(MessageEventArgs message)
        {
            DalrarelLogger.StartLoggingSession();
            var body = message.Data;
            DalrarelLogger.Info("Request body is: " + body);
            DalrarelLogger.Info("=====>>>>> Execute operation start");
            try
            {
                HandleCommand(message);
            }
            catch (Exception ex)
            {
                DalrarelLogger.Error("Execute operation problems: ", ex);
            }
            finally
            {
                DalrarelLogger.Info("=====>>>>> Execute operation end");
                DalrarelLogger.FinishLoggingSession();
            }
        }

        private void HandleCommand(MessageEventArgs message)
        {
            // This first pass only needs Operation, RequestId and Metadata. Invalid JSON, or a
            // null Operation at the lookup below, throws before the try, so such messages get no
            // error reply.
            var parsedPayload = JsonConvert.DeserializeObject<BasePayload>(message.Data);
            handlers.TryGetValue(parsedPayload.Operation, out var handler);
            Object result;
            try
            {
                // An unknown operation becomes an UNKNOWN_ERROR result through the general catch
                // below, so the sender still gets a reply.
                if (handler == null)
                {
                    throw new Exception("Unknown operation: " + parsedPayload.Operation);
                }
                // Second parse into the handler's declared payload type; if it fails, the catches
                // below still take RequestId from the first-pass payload.
                parsedPayload = (BasePayload)JsonConvert.DeserializeObject(message.Data, handler.GetPayloadType());
                result = handler.HandleCommand(parsedPayload);
            }
            catch (DalrarelLogicException ex)
            {
                // Logic errors keep their own ErrorCode as a string; every other exception is
                // reported below as UNKNOWN_ERROR with its message.
                result =  new CommonErrorDto
                {
                    RequestId = parsedPayload.RequestId,
                    ErrorMessage = ex.Message,
                    ErrorCode = ex.ErrorCode.ToString(),
                };
                DalrarelLogger.Error("Result exception ==> DalrarelLogicException", ex);
            }
            catch (Exception ex)
            {
                result = new CommonErrorDto
                {
                    RequestId = parsedPayload.RequestId,
                    ErrorMessage = ex.Message,
                    ErrorCode = "UNKNOWN_ERROR",
                };
                DalrarelLogger.Error("Result exception ==> Необработанная ошибка", ex);
            }

            // A handler that returns null gets no reply sent.
            if (result != null)
            {
                // Without metadata or a callback type the reply goes over HTTP; a value other than
                // HttpRequest or socket sends nothing.
                var callbackType = parsedPayload?.Metadata?.CallbackType ?? HTTP_REQUEST;
                // Results already implementing OperationInfoI go out unchanged; everything else,
                // error DTOs included, is wrapped in CallbackResult, so a handler returning a list
                // is sent as {"rID": ..., "result": [...]}.
                var resultObject = result is OperationInfoI
                    ? result
                    : new CallbackResult
                    {
                        RequestId = parsedPayload.RequestId,
                        Result = result
                    };

                if (callbackType.Equals(HTTP_REQUEST))
                {
                    var baseUrl = monoConnector.GetMonoUrl();
                    // Default target is MonoConnector's base URL plus /callback/ and the endpoint
                    // suffix; operation system::getLogs gives /callback/upload/logs, any other
                    // operation name is used verbatim.
                    var path = "/callback/" + ConvertOperationToEndpointSuffix(parsedPayload.Operation);
                    var callbackUri = parsedPayload?.Metadata?.CallbackUri;
                    var callbackPath = parsedPayload?.Metadata?.CallbackPath;
                    DalrarelLogger.Info($"baseUrl => {baseUrl}, path => {path}, callbackUri => {callbackUri}, callbackPath => {callbackPath}");
                    // The metadata address replaces the default only when both callbackUri and
                    // callbackPath are present; one alone is ignored.
                    if (callbackUri != null && callbackPath != null)
                    {
                        baseUrl = callbackUri;
                        path = callbackPath;
                    }
                    // Only the log upload operation sets this flag for PerformSend.
                    var needConvertAsJString = parsedPayload.Operation.Equals("system::getLogs");
                    monoConnector.PerformSend(resultObject, baseUrl, path, needConvertAsJString);
                }
                else if (callbackType.Equals(SOCKET))
                {
                    // The socket reply is the JSON text of the same object; Send throws
                    // SendMessageException when the pipe is not connected, which Handle then logs.
                    SocketSender.Send(JsonConvert.SerializeObject(resultObject));
                }
            }
        }

        private string ConvertOperationToEndpointSuffix(string operation)
        {
            if (operation.Equals("system::getLogs"))
            {
                return "upload/logs";
            }

            return operation;
        }
    }
}
