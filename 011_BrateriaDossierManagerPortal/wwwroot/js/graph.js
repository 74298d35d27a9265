// E-mail cluster graph (ES module, imported by the EmailCluster page): draws the e-mails as nodes
// and their links as edges in an SVG inside #graph-container; a click selects a node (Ctrl/Shift
// adds to the selection), a click on the background clears it. The selection is handed to the page
// through the [JSInvokable] SetSelectedNodeIds of the page whose reference it was handed.

const SVG_NS = "http://www.w3.org/2000/svg";
const PALETTE = ["#2f6f9f", "#c0504d", "#9bbb59", "#8064a2", "#f79646", "#4bacc6", "#7f7f7f", "#d99694"];

function groupColour(group, groups) {
    if (!group) {
        return PALETTE[PALETTE.length - 1];
    }
    if (!groups.has(group)) {
        groups.set(group, PALETTE[groups.size % (PALETTE.length - 1)]);
    }
    return groups.get(group);
}

// Nodes start on a circle and are spread by a simple force layout: all nodes repel, edges pull.
function layout(nodes, edges, width, height) {
    const count = nodes.length;
    const positions = new Map();
    const radius = Math.min(width, height) / 2 - 40;
    nodes.forEach((node, index) => {
        const angle = (2 * Math.PI * index) / Math.max(count, 1);
        positions.set(node.id, { x: width / 2 + radius * Math.cos(angle), y: height / 2 + radius * Math.sin(angle) });
    });
    const ideal = Math.sqrt((width * height) / Math.max(count, 1)) * 0.6;
    for (let iteration = 0; iteration < 150; iteration++) {
        const moves = new Map(nodes.map(n => [n.id, { x: 0, y: 0 }]));
        for (let i = 0; i < count; i++) {
            for (let j = i + 1; j < count; j++) {
                const a = positions.get(nodes[i].id), b = positions.get(nodes[j].id);
                let dx = a.x - b.x, dy = a.y - b.y;
                const distance = Math.max(Math.hypot(dx, dy), 0.01);
                const force = (ideal * ideal) / distance;
                dx = (dx / distance) * force; dy = (dy / distance) * force;
                moves.get(nodes[i].id).x += dx; moves.get(nodes[i].id).y += dy;
                moves.get(nodes[j].id).x -= dx; moves.get(nodes[j].id).y -= dy;
            }
        }
        edges.forEach(edge => {
            const a = positions.get(edge.from), b = positions.get(edge.to);
            if (!a || !b) {
                return;
            }
            let dx = a.x - b.x, dy = a.y - b.y;
            const distance = Math.max(Math.hypot(dx, dy), 0.01);
            const force = (distance * distance) / ideal;
            dx = (dx / distance) * force; dy = (dy / distance) * force;
            moves.get(edge.from).x -= dx; moves.get(edge.from).y -= dy;
            moves.get(edge.to).x += dx; moves.get(edge.to).y += dy;
        });
        const step = 10 * (1 - iteration / 150) + 1;
        nodes.forEach(node => {
            const move = moves.get(node.id), position = positions.get(node.id);
            const length = Math.max(Math.hypot(move.x, move.y), 0.01);
            position.x = Math.min(width - 20, Math.max(20, position.x + (move.x / length) * Math.min(length, step)));
            position.y = Math.min(height - 20, Math.max(20, position.y + (move.y / length) * Math.min(length, step)));
        });
    }
    return positions;
}

export function initializeGraph(nodes, edges, page) {
    const container = document.getElementById("graph-container");
    if (!container) {
        return;
    }
    nodes = nodes || [];
    edges = edges || [];
    container.innerHTML = "";

    const width = container.clientWidth || 800;
    const height = container.clientHeight || 500;
    const positions = layout(nodes, edges, width, height);
    const groups = new Map();
    const selected = new Set();

    const svg = document.createElementNS(SVG_NS, "svg");
    svg.setAttribute("width", "100%");
    svg.setAttribute("height", height);
    svg.setAttribute("viewBox", `0 0 ${width} ${height}`);
    svg.classList.add("graph-svg");
    container.appendChild(svg);

    edges.forEach(edge => {
        const a = positions.get(edge.from), b = positions.get(edge.to);
        if (!a || !b) {
            return;
        }
        const line = document.createElementNS(SVG_NS, "line");
        line.setAttribute("x1", a.x); line.setAttribute("y1", a.y);
        line.setAttribute("x2", b.x); line.setAttribute("y2", b.y);
        line.setAttribute("class", "graph-edge");
        svg.appendChild(line);
    });

    const circles = new Map();
    const notify = () => page.invokeMethodAsync("SetSelectedNodeIds", Array.from(selected));

    nodes.forEach(node => {
        const position = positions.get(node.id);
        const group = document.createElementNS(SVG_NS, "g");
        group.setAttribute("class", "graph-node");
        group.setAttribute("transform", `translate(${position.x},${position.y})`);

        const circle = document.createElementNS(SVG_NS, "circle");
        circle.setAttribute("r", 10);
        circle.setAttribute("fill", groupColour(node.group, groups));
        group.appendChild(circle);
        circles.set(node.id, circle);

        const label = document.createElementNS(SVG_NS, "text");
        label.setAttribute("y", 24);
        label.setAttribute("text-anchor", "middle");
        label.textContent = node.label;
        group.appendChild(label);

        if (node.title) {
            const title = document.createElementNS(SVG_NS, "title");
            title.textContent = node.title;
            group.appendChild(title);
        }

        group.addEventListener("click", event => {
            event.stopPropagation();
            if (!(event.ctrlKey || event.shiftKey || event.metaKey)) {
                selected.forEach(id => circles.get(id)?.classList.remove("selected"));
                selected.clear();
            }
            if (selected.has(node.id)) {
                selected.delete(node.id);
                circle.classList.remove("selected");
            } else {
                selected.add(node.id);
                circle.classList.add("selected");
            }
            notify();
        });
        svg.appendChild(group);
    });

    svg.addEventListener("click", () => {
        selected.forEach(id => circles.get(id)?.classList.remove("selected"));
        selected.clear();
        notify();
    });
}
