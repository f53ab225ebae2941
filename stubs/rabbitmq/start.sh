#!/bin/sh
# Starts Debian's rabbitmq-server (the broker behind System.Messaging on Mono, through
# Mono.Messaging.RabbitMQ) on 127.0.0.1:5672 without systemd. Run as root. Safe to run twice.
export RABBITMQ_NODE_IP_ADDRESS=127.0.0.1
export ERL_EPMD_ADDRESS=127.0.0.1
export RABBITMQ_SERVER_ADDITIONAL_ERL_ARGS="-kernel inet_dist_use_interface {127,0,0,1}"
pid=/var/lib/rabbitmq/mnesia/rabbit@$(hostname -s).pid
rabbitmqctl -q status >/dev/null 2>&1 && exit 0
rabbitmq-server -detached || exit 1
rabbitmqctl wait -q --timeout 60 "$pid"
