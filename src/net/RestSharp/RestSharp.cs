/*
 * Declares the success and error callback delegates: one receives typed data, the other an error
 * message string.
 */
using System;
using System.Windows;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serializers;
using weltator.module.runnable;
using weltator.module.runnable.task;
namespace weltator.net.RestSharp
{
    delegate void Success<in T>(T data);
    delegate void Error(String errMsg);
}
